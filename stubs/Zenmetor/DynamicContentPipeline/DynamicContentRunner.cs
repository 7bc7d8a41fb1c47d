// Stand-in helper of Zenmetor.DynamicContentPipeline: a hidden behaviour that runs the content update across frames.
using UnityEngine;

namespace Zenmetor.DynamicContentPipeline
{
    internal sealed class DynamicContentRunner : MonoBehaviour
    {
    }
}
