/*
 * Defers attaching skinned parts to a character root. Enqueue hides the part and queues it, and
 * Update bakes at most one job per frame. Bake reparents the part under the root with an identity
 * local transform, rebinds its bones to the root's bones and moves its renderers to the Enemy
 * layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinBakerQueue : MonoBehaviour
{
    private class BakeJob
    {
        public GameObject Root;
        public GameObject Part;
    }

    private readonly Queue<BakeJob> _jobs = new Queue<BakeJob>();

    public static SkinBakerQueue Create()
    {
        GameObject go = new GameObject("SkinBakerQueue");
        return go.AddComponent<SkinBakerQueue>();
    }

    public void Enqueue(GameObject root, GameObject part)
    {
        part.SetActiveRecursively(false);
        BakeJob job = new BakeJob();
        job.Root = root;
        job.Part = part;
        _jobs.Enqueue(job);
    }

    void Update()
    {
        while (_jobs.Count > 0)
        {
            BakeJob job = _jobs.Dequeue();
            // Jobs whose root or part has been destroyed are dropped without using up the frame's
            // bake. For example, with the queue holding a dead job, then A, then B, this frame
            // drops the dead job and bakes A, and B waits for the next frame.
            if (job.Root == null || job.Part == null)
                continue;

            job.Part.SetActiveRecursively(true);
            Bake(job.Root, job.Part);
            break;
        }
    }

    public static void Bake(GameObject root, GameObject part)
    {
        part.transform.parent = root.transform;
        part.transform.localPosition = Vector3.zero;
        part.transform.localRotation = Quaternion.identity;
        part.transform.localScale = Vector3.one;
        Utils.ReplaceBonesByRootBones(root, part);
        Utils.SetLayerToRenderers(part, "Enemy");
    }
}
