/*
 * Create attaches the component to a new GameObject. From Start onward it allocates one more 1 MiB
 * byte array every frame and keeps them all in _data, so none can be collected, and it never
 * stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MemoryEater : MonoBehaviour
{
    private const int KILO_STEP = 1 << 10;

    private readonly float TIME_STEP_SEC = 0;

    private List<byte[]> _data;

    public static void Create()
    {
        new GameObject("MemoryEater").AddComponent<MemoryEater>();
    }

    private void Start()
    {
        _data = new List<byte[]>();
        StartCoroutine("EatMegabyteCoroutine");
    }

    private int _fillMb
    {
        get
        {
            // Each entry is 1 MiB, so this equals the entry count: 300 arrays read as 300.
            return _data.Count * KILO_STEP / KILO_STEP;
        }
    }

    private int _totalMb
    {
        get
        {
            // Shifting right by 20 turns bytes into whole mebibytes; for example, 3,145,728 bytes
            // gives 3.
            return NativeUtils.GetCurrentMemoryBytes() >> 20;
        }
    }

    private IEnumerator EatMegabyteCoroutine()
    {
        while (true)
        {
            AddMoreMemory();
            if (TIME_STEP_SEC > 0)
            {
                yield return new WaitForSeconds(TIME_STEP_SEC);
            }
            else
            {
                yield return null;
            }
        }
    }

    private void AddMoreMemory()
    {
        _data.Add(new byte[KILO_STEP * KILO_STEP]);
    }
}
