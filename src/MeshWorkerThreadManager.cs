/*
 * Moves per-geometry vertex preparation to background threads. AddToUpdateQueue either merges a
 * new transform into the Data already waiting for that GInfo or enqueues a new one. Each worker
 * dequeues under nextDataQueueLock, advances animation, fills its own Output buffers and hands
 * them to VOCollection.UpdateVertsFromWorkerThread. Data objects are recycled through a concurrent
 * queue. Shutdown calls StopAllThreads, then the AreAllThreadsFinished coroutine waits for every
 * worker before clearing the queues.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public static class MeshWorkerThreadManager
{
    private static object nextDataQueueLock = new object();
    private static Queue<Data> nextDataToProcess = new Queue<Data>();
    private static int currentThreads;
    private static int threadsToUse;
    /// <summary>
    /// Maps each GInfo to its pending Data, so updates made before processing merge into it. An
    /// entry lives only from enqueue until a worker dequeues it.
    /// </summary>
    private static Dictionary<VOCollection.GInfo, Data> dataByVO = new Dictionary<VOCollection.GInfo, Data>();
    private static ConcurrentQueue<Data> reusableDataQueue = new ConcurrentQueue<Data>();

    /// <summary>
    /// Per-thread scratch buffers, reused across items, with an initial capacity of 1500. list4
    /// holds blend vertices and stays empty when nothing blends.
    /// </summary>
    private class Output
    {
        public Vector3 outputScale;
        public DirectAccessList<Vector3> list1 = new DirectAccessList<Vector3>(1500);
        public DirectAccessList<CustomVertexBufferMesh.CustomVertexData3> list3 = new DirectAccessList<CustomVertexBufferMesh.CustomVertexData3>(1500);
        public DirectAccessList<CustomVertexBufferMesh.CustomVertexData4> list4 = new DirectAccessList<CustomVertexBufferMesh.CustomVertexData4>(1500);

        public void ClearAndEnsureAtLeast(int vLength)
        {
            list1.ClearAndEnsureAtLeast(vLength);
            list3.ClearAndEnsureAtLeast(vLength);
            list4.ClearAndEnsureAtLeast(vLength);
        }
    }

    private class ThreadData
    {
        private Thread thread;
        public Output output = new Output();
        /// <summary>
        /// The main thread sets stop to end the loop in Run. finished starts true, turns false on
        /// Start and true again when Run exits; IsAnyThreadStillRunning polls it.
        /// </summary>
        public bool stop;
        public bool finished;
        public int threadNumber;

        public ThreadData(int threadNumber)
        {
            this.threadNumber = threadNumber;
            thread = new Thread(Run);
            finished = true;
        }

        internal void Start()
        {
            finished = false;
            stop = false;
            thread.Start(this);
        }

        internal void Stop()
        {
            stop = true;
        }

        internal void Finished()
        {
            finished = true;
            output = null;
        }
    }

    private class Data
    {
        public VOCollection voCollection;
        public VOCollection.GInfo gInfo;
        public Vector3 offset, scale;
        public Quaternion rotation;
        public float deltaTime;
        private int _n;
        public int n
        {
            get
            {
                if (_n == 0)
                {
                    _n = nextDataNumber++;
                }
                return _n;
            }
        }

        public void AssignData(VOCollection voCollection, VOCollection.GInfo gInfo, Vector3 offset, Vector3 scale, Quaternion rotation, float deltaTime)
        {
            this.voCollection = voCollection;
            this.gInfo = gInfo;
            this.offset = offset;
            this.scale = scale;
            this.rotation = rotation;
            this.deltaTime = deltaTime;
        }

        public void UpdateExistingData(Vector3 offset, Vector3 scale, Quaternion rotation, float deltaTime)
        {
            this.offset = offset;
            this.scale = scale;
            this.rotation = rotation;
            // Time adds up while waiting: two updates of 0.02 s at timeFactor 0.5 leave deltaTime
            // at 0.01 + 0.01 = 0.02.
            this.deltaTime += deltaTime;
        }
    }


    private static int nextDataNumber = 1;
    private static List<ThreadData> threads = new List<ThreadData>();

    public static void Run(object threadDataObject)
    {
        ThreadData threadData = (ThreadData)threadDataObject;
        UnityEngine.Debug.Log("Starting mesh thread {0}.".Insert(threadData.threadNumber));
        while (!threadData.stop)
        {
            Data data = null;

            //reentrant lock
            lock (nextDataQueueLock)
            {
                if (nextDataToProcess.Count > 0)
                {
                    data = nextDataToProcess.Dequeue();
                    // Removed under the same lock, so later updates create a new Data rather than
                    // altering one being processed.
                    dataByVO.Remove(data.gInfo);
                }
            }

            if (data != null)
            {
                Process(data, threadData.output);
                ReturnData(data);
            }
            else
            {
                // Sleeps 1 ms when the queue is empty instead of spinning.
                Thread.Sleep(1);
            }
        }
        threadData.Finished();
        UnityEngine.Debug.Log("Stopping mesh thread {0}.".Insert(threadData.threadNumber));
    }

    public static void StartAllThreads()
    {
        if (threadsToUse == 0)
        {
            // Leaves two cores free and caps at maxMeshThreadsToUse. With 8 cores and a cap of 4
            // this gives min(6, 4) = 4 threads; with 2 cores or fewer it gives 0.
            threadsToUse = Mathf.Clamp(SystemInfo.processorCount - 2, 0, Parameters.values.maxMeshThreadsToUse);
        }
        UnityEngine.Debug.Log("Data queue count before creating threads = {0}".Insert(nextDataToProcess.Count));
        for (int i = 0; i < threadsToUse; i++)
        {
            threads.Add(new ThreadData(i));
            threads[i].Start();
        }
        UnityEngine.Debug.Log("Created {0} mesh threads.".Insert(threads.Count));
    }

    public static void StopAllThreads()
    {
        for (int i = 0; i < threads.Count; i++)
        {
            //if thread is already stopped, no need to stop it again
            if (!threads[i].finished)
            {
                threads[i].Stop();
            }
        }
    }

    /// <summary>
    /// Coroutine that yields one frame at a time until every worker has left its loop, then drops
    /// the threads and any queued work.
    /// </summary>
    public static IEnumerator AreAllThreadsFinished()
    {
        while (IsAnyThreadStillRunning())
        {
            yield return null;
        }
        UnityEngine.Debug.Log("All mesh threads are stopped. Clearing up mesh data queue.");
        threads.Clear();
        //After mesh data processing threads are stopped clear the data queue.
        lock (nextDataQueueLock)
        {
            nextDataToProcess.Clear();
            dataByVO.Clear();
        }
        UnityEngine.Debug.Log("meshDataQueue.Count = " + nextDataToProcess.Count);
    }

    private static bool IsAnyThreadStillRunning()
    {
        for (int i = 0; i < threads.Count; i++)
        {
            if (!threads[i].finished)
            {
                return true;
            }
        }
        return false;
    }

    public static void AddToUpdateQueue(VOCollection voCollection, VOCollection.Info info, Vector3 offset, Vector3 scale, Quaternion rotation, float timeFactor)
    {
        foreach (VOCollection.GInfo gInfo in info.g)
        {
            Data data;
            lock (nextDataQueueLock)
            {
                // A waiting item for this GInfo takes the new transform and adds this frame's
                // scaled time, so no second item is queued.
                if (dataByVO.TryGetValue(gInfo, out data))
                {
                    data.UpdateExistingData(offset, scale, rotation, Time.deltaTime * timeFactor);
                }
            }
            if (data == null)
            {
                data = GetData(voCollection, gInfo, offset, scale, rotation, Time.deltaTime * timeFactor);
                lock (nextDataQueueLock)
                {
                    nextDataToProcess.Enqueue(data);
                    dataByVO[gInfo] = data;
                }
            }
        }
    }

    private static Data GetData(VOCollection voCollection, VOCollection.GInfo gInfo, Vector3 offset, Vector3 scale, Quaternion rotation, float deltaTime)
    {
        Data data;
        if (!reusableDataQueue.TryDequeue(out data))
        {
            data = new Data();
        }
        data.AssignData(voCollection, gInfo, offset, scale, rotation, deltaTime);
        return data;
    }

    private static void ReturnData(Data data)
    {
        reusableDataQueue.Enqueue(data);
    }

    private static void Process(Data data, Output output)
    {
        if (data.gInfo.ad != null)
        {
            data.gInfo.ad.UpdateAnimation(data.deltaTime);
        }
        CalculateAllVerts(data, output);
        // list4 goes as null when no blend vertices were written, and list1's count tells the
        // collection how many entries are valid.
        data.voCollection.UpdateVertsFromWorkerThread(data.gInfo, output.list1.GetUnderlyingArray(), output.list3.GetUnderlyingArray(), output.list4.Count > 0 ? output.list4.GetUnderlyingArray() : null, output.outputScale, output.list1.Count);
    }

    unsafe private static void CalculateAllVerts(Data data, Output output)
    {
        Vector4 compoundScaleOffset;
        Vector3 scale, offset;
        VOCollection.GInfo gInfo = data.gInfo;
        scale = data.scale;
        offset = data.offset;
        Quaternion rotation = data.rotation;

        //re-calculate compound scale 
        VOCollection.PerMeshCalculation(gInfo, ref offset, rotation, ref scale, out compoundScaleOffset);

        // PerMeshCalculation adjusts offset and scale by ref and yields compoundScaleOffset; the
        // adjusted scale is sent with the vertices.
        output.outputScale = scale;
        int vLength = gInfo.geometry.vertices.Length;

        Vector3[] v0 = null;
        Vector3[] v1 = null;
        float blend = 0.0f;
        // Blending uses the main and blend vertex sets plus the animation's weight. Otherwise one
        // set is used and blend stays 0.
        if (gInfo.IsNeedsBlending())
        {
            v0 = gInfo.GetMainVertices();
            v1 = gInfo.GetBlendVertices();
            blend = gInfo.ad.blend;
        }
        else
        {
            v0 = gInfo.GetAppropriateVertices();
        }

        // The buffers must hold vLength entries before the raw copies below write into them.
        output.ClearAndEnsureAtLeast(vLength);

        var list1 = output.list1.GetUnderlyingArray();
        var list3 = output.list3.GetUnderlyingArray();
        var list4 = output.list4.GetUnderlyingArray();

        CustomVertexBufferMesh.CustomVertexData3 data3Temp = default(CustomVertexBufferMesh.CustomVertexData3);
        data3Temp.texcoord1 = offset;
        data3Temp.texcoord2 = compoundScaleOffset;
        data3Temp.texcoord5 = blend;

        fixed (CustomVertexBufferMesh.CustomVertexData3* cvb3 = &list3[0])
        {
            // Copies data3Temp's 32 bytes vLength times, because offset, compound scale and blend
            // are the same for every vertex.
            UnsafeUtility.MemCpyReplicate(cvb3, &data3Temp, 32, vLength);
        }

        fixed (Vector3* vec3 = &v0[0])
        {
            fixed (Vector3* vec3Out = &list1[0])
            {
                // Raw copy of vLength positions at 12 bytes each, three floats per Vector3.
                UnsafeUtility.MemCpy(vec3Out, vec3, vLength * 12);
            }
        }

        // Counts are set by hand because the raw copies bypass the lists' normal add path.
        output.list1.ManuallySetCount(vLength);
        output.list3.ManuallySetCount(vLength);

        if (v1 != null)
        {
            fixed (Vector3* _vec3b = &v1[0])
            {
                fixed (CustomVertexBufferMesh.CustomVertexData4* _vec3bOut = &list4[0])
                {
                    UnsafeUtility.MemCpy(_vec3bOut, _vec3b, vLength * 12);
                }
            }
            output.list4.ManuallySetCount(vLength);
        }
        else
        {
            output.list4.ManuallySetCount(0);
        }
    }

    public static bool IsMeshWorkerThreadsBeingUsed()
    {
        // True only when at least one thread was configured and the saved multiThreadedRendering
        // setting is 1.
        return threadsToUse > 0 && GlobalSave.instance.multiThreadedRendering == 1;
    }
}
