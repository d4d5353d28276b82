/*
 * Runs callbacks on one background thread and can skip queued entries that later ones make
 * redundant. RegisterCallBack returns a posting delegate. Values posted while the queue is started
 * go into a shared queue; values posted while it is stopped are dropped. On each pass the worker
 * moves everything from the shared queue into a local one and asks each entry's duplicate finder
 * whether to skip it. It hands only the first entry not skipped to its processor. The thread
 * sleeps only when the local queue is empty, until a post or Stop wakes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace NorlaLia.Core.Common
{
    internal class ThreadedQueue
    {
        private class ValueInfo
        {
            public Guid _callBackId;
            public object _value;
            public Func<ValueInfo, IEnumerable<ValueInfo>, bool> _duplicateEntryFinderCallBack;
            public Action<ValueInfo> _entryProcessorCallBack;
        }

        /// <summary>
        /// Returns true to skip value. valuesToCompareArray holds the later local-queue values from
        /// the same registration; allValues holds the later values of every registration.
        /// </summary>
        public delegate bool DuplicateEntryFinderCallBack<T>(T value, T[] valuesToCompareArray, IEnumerable<object> allValues);
        public delegate void EntryProcessorCallBack<T>(T value);

        volatile bool _isStarted = false;
        Queue<ValueInfo> _itemQueue;
        Thread _thread;
        EventWaitHandle _queueReadyEvent;
        EventWaitHandle _threadExitEvent;

        public ThreadedQueue()
        {
            _itemQueue = new Queue<ValueInfo>();
        }
        
        public Action<T> RegisterCallBack<T>(ThreadedQueue.DuplicateEntryFinderCallBack<T> duplicateEntryFinderCallBack, ThreadedQueue.EntryProcessorCallBack<T> entryProcessorCallBack)
        {
            // A finder that throws counts as a skip, so the entry is dropped rather than
            // processed.
            Func<ValueInfo, IEnumerable<ValueInfo>, bool> duplicateEntryFinderCallBackInline = (value, valuesToCompare) =>
            {
                try
                {
                    if (duplicateEntryFinderCallBack != null)
                    {
                        T[] valuesToCompareArray = valuesToCompare.Where(v => v._callBackId == value._callBackId).Select(i => i._value).ToList().Cast<T>().ToArray();
                        return (duplicateEntryFinderCallBack.Invoke((T)value._value, valuesToCompareArray, valuesToCompare.Select(a => a._value).ToList()));
                    }
                }
                catch (Exception)
                {
                    // Skipping the processing.
                    return true;
                }

                return false;
            };

            // Exceptions from the processor are swallowed, so one failing value does not stop the
            // worker thread.
            Action<ValueInfo> entryProcessorCallBackInline = value =>
            {
                try
                {
                    entryProcessorCallBack?.Invoke((T)value._value);
                }
                catch (Exception)
                {
                    // Ignore error in user call back.
                }

                return;
            };

            // Each registration gets its own id, which is how the finder sees only its own values
            // in the typed array.
            Guid callbackId = Guid.NewGuid();
            return new Action<T>(value =>
            {
                if (value == null)
                {
                    return;
                }

                lock (this)
                {
                    // Values posted before Start or after Stop are dropped silently.
                    if (_isStarted)
                    {
                        ValueInfo info = new ValueInfo();
                        info._callBackId = callbackId;
                        info._duplicateEntryFinderCallBack = duplicateEntryFinderCallBackInline;
                        info._entryProcessorCallBack = entryProcessorCallBackInline;
                        info._value = value;

                        _itemQueue.Enqueue(info);
                        _queueReadyEvent.Set();
                    }
                }

                return;
            });
        }

        /// <summary>
        /// Fresh events and a fresh thread are made on each start, so the queue can be stopped and
        /// started again. A second Start while running does nothing.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                if (!_isStarted)
                {
                    _isStarted = true;
                    _queueReadyEvent = new AutoResetEvent(false);
                    _threadExitEvent = new ManualResetEvent(false);

                    _thread = new Thread(new ThreadStart(threadProc));
                    _thread.IsBackground = true;
                    _thread.Name = "ThreadedQueue thread";
                    _thread.Start();
                }
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (_isStarted)
                {
                    _isStarted = false;

                    // _isStarted is cleared before the exit event is set, so the worker leaves its
                    // loop whether it is waiting or busy. New posts are refused once the lock is
                    // released.
                    _threadExitEvent.Set();
                    // The lock is let go while joining: the worker takes it at each pass, and an
                    // entry processor may take it to post.
                    Monitor.Exit(this);
                    _thread.Join();
                    Monitor.Enter(this);

                    _threadExitEvent.Dispose();
                    _threadExitEvent = null;

                    _queueReadyEvent.Dispose();
                    _queueReadyEvent = null;

                    // Entries still waiting are discarded, not processed.
                    _itemQueue.Clear();
                }
            }
        }

        private void threadProc()
        {
            Queue<ValueInfo> localQueue = new Queue<ValueInfo>();
            // The exit event is first in the array, so when both events are set WaitAny reports
            // index 0 and the thread exits.
            WaitHandle[] waitHandles = { _threadExitEvent, _queueReadyEvent };
            while (_isStarted)
            {
                lock (this)
                {
                    if (_itemQueue.Count > 0)
                    {
                        ValueInfo value;
                        while (_itemQueue.Count > 0)
                        {
                            value = _itemQueue.Dequeue();
                            if (value == null)
                            {
                                break;
                            }

                            localQueue.Enqueue(value);
                        }
                    }
                }

                ValueInfo valueToProcess = null;
                // Example: take a finder that skips a value whenever valuesToCompareArray is not
                // empty, and posts A1, A2, A3 drained together. A1 is compared with [A2, A3] and
                // skipped, A2 with [A3] and skipped, and A3 with [] and processed. Only the last
                // value of a burst runs.
                while (localQueue.Count > 0)
                {
                    valueToProcess = localQueue.Dequeue();
                    if (valueToProcess == null || valueToProcess._duplicateEntryFinderCallBack == null || !valueToProcess._duplicateEntryFinderCallBack.Invoke(valueToProcess, localQueue))
                    {
                        break;
                    }

                    valueToProcess = null;
                }

                if (valueToProcess != null && valueToProcess._entryProcessorCallBack != null)
                {
                    valueToProcess._entryProcessorCallBack.Invoke(valueToProcess);
                }

                // While local entries remain, the loop goes straight to the next pass without
                // waiting, and that pass also picks up newly posted values.
                if (localQueue.Count == 0)
                {
                    int signaledIndex = WaitHandle.WaitAny(waitHandles);
                    // If signaledIndex is 0 then _threadExitEvent is set and we need to exit.
                    // If _queueReadyEvent is set then the queue is not empty.
                    if (signaledIndex == 0)
                    {
                        return;
                    }
                }
            }
        }
    }
}
