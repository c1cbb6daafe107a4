/*
 * Recycles a fixed number of image buffers between a producer and the code reading frames. A free
 * pool holds empty buffers and a data pool holds filled frames. A producer pops a free buffer,
 * fills it and pushes it as data; PopDataBuf takes frames out, and PushFreeBuf puts buffers back.
 * Both pools are LimitConcurrentQueue instances capped at the same limit, and every push or pop of
 * a pool takes _lockObject, so a reallocation cannot interleave with them. inputSema is released
 * once for each frame the data pool accepts.
 */
using System.Collections.Concurrent;
using System.Threading;
using Stan._Image;
using System.Diagnostics;

namespace obdaTix
{
    public class DataCollection
    {
        private int _collectionLimit;
        #region для диагностики

        /// <summary>
        /// Number of frames the data pool refused because it already held the limit.
        /// </summary>
        public int RejectDataQueueCount
        {
            get { return _dataPool.RejectedCount; }
        }

        public int RejectReadyQueueCount
        {
            get { return _freePool.RejectedCount; }
        }

        /// <summary>
        /// Counts PopDataBuf calls that returned null after all three tries.
        /// </summary>
        public int FullDataQueueCount
        {
            get { return _dataQueueErrCount; }
        }

        /// <summary>
        /// Counts PopFreeBuf calls that found the free pool empty.
        /// </summary>
        public int FullFreeQueueCount
        {
            get { return _freeQueueErrCount; }
        }
        int _dataQueueErrCount = 0;
        int _freeQueueErrCount = 0;
        #endregion

        LimitConcurrentQueue<IImage> _dataPool = null;         // пул кадров
        LimitConcurrentQueue<IImage> _freePool = null;     // пул пустых буферов
        public Semaphore inputSema = null;                     // отклик на добавление кадра в очередь
        private string _name;

        bool isColor = false;

        private int _cnt = 1;
        
        private object _lockObject = new object();

        public DataCollection( int wid, int hig, bool _isColor, string name = null, int limit = 3)
        {
            _name = name == null ? ("Data sema " + _cnt++) : name;

            _collectionLimit = limit;
            this._dataPool = new LimitConcurrentQueue<IImage>( _collectionLimit);
            this._freePool = new LimitConcurrentQueue<IImage>( _collectionLimit);
            // Starts at zero and has a maximum equal to the pool limit, so its count can never
            // exceed what the data pool can hold.
            this.inputSema = new Semaphore(0, _collectionLimit );
            this.isColor = _isColor;
            ReAllocBuffers( wid, hig);           
        }

        public void ReAllocBuffers(int wid, int hig)
        {
            IImage bufCamera;
            // Both pools and the semaphore are drained before allocating, so frames of the old
            // size are dropped and the semaphore count matches the now empty data pool.
            // WaitOne(10) returns false once the count reaches zero, which ends that loop.
            lock (_lockObject)
            {
            // очистить всё
                while (!_freePool.IsEmpty)
                    _freePool.TryDequeue(out bufCamera);

                while (!_dataPool.IsEmpty)
                    _dataPool.TryDequeue(out bufCamera);

                while (inputSema.WaitOne(10)) ;
              
              // создать новый столько раз сколько надо
                for (int i = 0; i < _collectionLimit; i++)
                {
                    // Colour collections get _Image16C buffers and others get _Image16G, each wid
                    // by hig. With the default limit of 3, three buffers are made.
                    if (this.isColor)
                        bufCamera = new _Image16C(wid, hig);
                    else
                        bufCamera = new _Image16G(wid, hig);

                    _freePool.Enqueue(bufCamera);
                }
            }
        }

        public IImage PopFreeBuf()
        {
            IImage result;
            lock (_lockObject)
            {
                if (_freePool.TryDequeue(out result))
                    return result;
                else
                {
                    _freeQueueErrCount++;
                    return null;
                }
            }
        }

        public void PushFreeBuf( IImage item)
        {
            lock (_lockObject)
            {
                _freePool.Enqueue(item);
            }
        }

        public IImage PopDataBuf()
        {
            IImage result;
            bool suc;
            // The lock is held only around each dequeue and the sleep happens outside it, so
            // producers can push meanwhile. An empty pool costs three tries and about 60 ms before
            // null is returned.
            for (int i = 0; i < 3; ++i)
            {
                lock (_lockObject)
                {
                    suc = _dataPool.TryDequeue(out result);
                }
                if (suc) 
                    return result;
                Thread.Sleep(20);
            }
            _dataQueueErrCount++;
            return null;
        }

        public void PushDataBuf(  IImage item)
        {
            // процедура перепичкана checkами переполнения очередей datarejected и free
            lock (_lockObject)
            {
                // When the data pool is at its limit, the item is not stored and only the reject
                // counter grows. The semaphore is released only for accepted frames.
                _dataPool.Enqueue(item);
                if (!_dataPool.isRejected)
                {
                    try
                    {
                        // If the semaphore is already at its maximum, the frame stays queued but
                        // no extra release is recorded.
                        inputSema.Release();
                    }
                    catch (SemaphoreFullException)
                    {
                        Debug.WriteLine(_name + ": Теряем кадр, ибо некуда пихать его");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a size cap to ConcurrentQueue: Enqueue drops the item once Count has reached the limit,
    /// sets isRejected and counts it. DataCollection calls it only under its own lock.
    /// </summary>
    public class LimitConcurrentQueue<T> : ConcurrentQueue<T>
    {
        private int _collectionLimit;
        public bool isRejected = false;
        public int RejectedCount
        {
            get { return _rejectedCount; }
        }
        int _rejectedCount = 0;
        public LimitConcurrentQueue(int limit)
        {
            this._collectionLimit = limit;
        }

        public void Enqueue(T item)
        {
            // isRejected describes only the most recent call, so it must be read right after
            // Enqueue, as PushDataBuf does under its lock.
            isRejected = false;
            if (Count < _collectionLimit)
                base.Enqueue(item);
            else
            {
                isRejected = true;
                _rejectedCount++;
            }
        }

    }
}
