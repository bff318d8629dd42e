using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Audio
{
    public class WaveIn
    {
        Logger _log = Logger.GetInstance();

        // how many buffers will we have to record in?
        public const int MAX_BUFFERS = 100;
        // after this many the WaveInResultQueue will be cleared
        public const int MAX_RESULT_QUEUE = 100;

        public static List<byte[]> WaveInResultQueue = new List<byte[]>();
        public static AutoResetEvent WaveInResultReady = new AutoResetEvent(false);

        int _samplesPerSec = 8000;
        int _bitsPerSample = 8;
        int _channels = 1;
        bool _live;
        int _bufferSize;

        // previously allocated buffers we will be reusing
        BufferItem[] _buffers;
        int _currentBuffer;

        // handle to waveIn device
        IntPtr _wavDevHandle = IntPtr.Zero;


        // waveInProc is the provided call back for when our buffer is full
        // we jump on mikeThreadLoop when the buffer results
        waveInProc _waveInProc;
        AutoResetEvent _mikeFilledBuffer = new AutoResetEvent(false);
        int _filledBufferCount;
        readonly object _deviceLock = new object();
        Thread _mikeThread;

        bool _isDisposed;

        public WaveIn(int samplesPerSec, int bitsPerSample, int channels, int bufferSize)
        {
            // Only the lower bounds are checked, so the minimum is 8000 Hz, 8 bits and one
            // channel; bufferSize is passed through unchecked.
            if (samplesPerSec < 8000 || bitsPerSample < 8 || channels < 1)
            {
                _log.WriteError("WaveIn: invalid arguments");
                throw new Exception(string.Format(UIText.Get("ErrFailedToOpenMike"), ""));
            }

            _live = true; 

            _log.WriteVerbose("Audio: WaveIn: Live");
            
            // initialize our recordings queue
            WaveInResultQueue.Clear();

            // initialize the buffers
            _samplesPerSec = samplesPerSec;
            _bitsPerSample = bitsPerSample;
            _channels = channels;
            _bufferSize = bufferSize;
            _buffers = new BufferItem[MAX_BUFFERS];

            WAVEFORMATEX wf = new WAVEFORMATEX();
            wf.wFormatTag = 1;                                      // uncompressed PCM audio
            wf.nChannels = (UInt16)_channels;
            wf.nSamplesPerSec = (UInt32)samplesPerSec;
            // For example, 8000 Hz, mono, 8 bits gives 8000 bytes per second and a block align of
            // 1; 44100 Hz, stereo, 16 bits gives 176400 and 4.
            wf.nAvgBytesPerSec = (UInt32)(_samplesPerSec * _channels * (_bitsPerSample / 8));
            wf.nBlockAlign = (UInt16)(_channels * (_bitsPerSample / 8));
            wf.wBitsPerSample = (UInt16)_bitsPerSample;
            wf.cbSize = 0;                                          // seems to be common nowadays

            //sets up the PInvoke declared function
            _waveInProc = new waveInProc(onWaveInProc);

            // Try to open up the waveIn, if it fails this will throw an exception
            int result = WaveMethods.waveInOpen(out _wavDevHandle, WaveMethods.WAVE_MAPPER, wf, _waveInProc, 0, WaveMethods.CALLBACK_FUNCTION);
            if (result != WaveMethods.MMSYSERR_NOERROR)
            {
                _log.WriteError("Audio exception in WaveIn constructor: result: {0}", MMSYSERR.GetText(result));
                _live = false;
                throw new Exception(string.Format(UIText.Get("ErrFailedToOpenMike"), MMSYSERR.GetText(result)));
            }

            // set the buffers
            prepareBuffers();

            // start the wavin
            result = WaveMethods.waveInStart(_wavDevHandle);
            if (result != WaveMethods.MMSYSERR_NOERROR)
            {
                _log.WriteError("Audio exception in Start: result: {0}", MMSYSERR.GetText(result));
                _live = false;
                throw new Exception(string.Format(UIText.Get("ErrFailedToOpenMike"), MMSYSERR.GetText(result)));
            }  
            
            // create a thread to sit back and wait for the callbacks,
            // a separate thread is needed because we must dispose of WaveIn when we close it.
            _mikeThread = new Thread(new ThreadStart(mikeThreadLoop));
            _mikeThread.IsBackground = true;
            _mikeThread.Name = "MicrophoneReadingThread";
            _mikeThread.Priority = ThreadPriority.Highest;
  
            // The reader thread runs before any buffer is queued, so the first filled buffer is
            // handled by a waiting loop.
            _mikeThread.Start();

            // wait for last as the mikeThread will assume live
            startBuffers();
        }

        ~WaveIn() { Dispose(); }

        public void Dispose()
        {
            // let go of the mikeThread
            lock (_deviceLock) { _live = false; }
            // Wakes the reader thread so WaitOne returns, sees _live false and leaves its loop;
            // this runs on every call, even a repeated one.
            _mikeFilledBuffer.Set();

            // Device teardown runs only once, however many times Dispose is called.
            if (_isDisposed)
            {
                return;
            }
            else
            {
                _isDisposed = true;
            }

            _log.WriteVerbose("Audio: WaveIn: Live No More");
            
            // we should close the wav device (you can only close if buffers are empty AKA stopped)     
            try
            {
                _log.WriteVerbose("Audio: In Dispose: started ");
                // calling reset to stop the device
                int result = WaveMethods.waveInReset(_wavDevHandle);
                if (result != WaveMethods.MMSYSERR_NOERROR)
                {
                    _log.WriteError("Audio exception in Dispose: waveInReset: result: {0}", MMSYSERR.GetText(result));
                }

                // first we need to unprepare any buffers that might me floating around since we are about to close
                _log.WriteVerbose("Audio: In Dispose: Unprepare buffers. _buffers.Count: {0}", _buffers.Length);
                foreach (BufferItem b in _buffers)
                {
                    // A null slot is one whose waveInPrepareHeader failed, so there is nothing to
                    // unprepare or free.
                    if (b != null)
                    {
                        result = WaveMethods.waveInUnprepareHeader(_wavDevHandle, b.HeaderHandle.AddrOfPinnedObject(), Marshal.SizeOf(b.Header));
                        if (result != WaveMethods.MMSYSERR_NOERROR)
                        {
                            _log.WriteError("Audio exception in Dispose: waveInUnprepareBuffers: result: {0}", MMSYSERR.GetText(result));
                        }

                        // Freed only after unprepare, because until then the device may still use
                        // the pinned header and data.
                        b.Dispose(); // let go of pinned byte[]
                    }
                }

                result = WaveMethods.waveInClose(_wavDevHandle);
                if (result != WaveMethods.MMSYSERR_NOERROR)
                {
                    _log.WriteError("Audio exception in Dispose: waveInClose: result: {0}", MMSYSERR.GetText(result));
                }
                _log.WriteVerbose("Audio: In Dispose: waveInClose done.");
                _wavDevHandle = IntPtr.Zero;
            }
            catch (Exception e)
            {
                _log.WriteError("Audio exception in WaveIn.Dispose: {0}", e.ToString());
            }
        }

        #region WaveIn Start Buffer Machinery
        private void startBuffers()
        {
                       
            // add all the buffers used in delaying the incoming wave, at start up
            for (int i = 0; i < _buffers.Length; i++)
            {
                addBuffer(i);
            }
        }
        #endregion

        // WaveInProc is calls when a buffer from waveIn fills up 
        private void onWaveInProc(IntPtr hdrvr, int uMsg, int dwUser, int dwParam1, int dwParam2)
        {
            // Callbacks arriving after Dispose has cleared _live are ignored. Work inside the
            // driver callback is kept to counting and setting an event; the copying and requeueing happen on
            // the reader thread.
            if (_live)
            {
                try
                {
                    // -> WIM_DATA described as: "Buffer filled. wParam = hwndWaveIn; lParam = lpWaveInHdr"
                    if (uMsg == WaveMethods.MM_WIM_DATA)
                    {
                        Interlocked.Increment(ref _filledBufferCount);
                        _mikeFilledBuffer.Set();              
                    }
                }
                catch (Exception e)
                {
                    _log.WriteError("Audio exception in onWaveInProc: {0}", e.ToString());
                }
            }
        }

        private void mikeThreadLoop()
        {        
            BufferItem buffer;

            while (_live)
            {
                _mikeFilledBuffer.WaitOne();
                while (_live && takeFilledBuffer())
                {
                    try
                    {
                        // The device fills buffers in the order they were added, so _currentBuffer
                        // always points at the oldest outstanding one.
                        buffer = _buffers[_currentBuffer];

                        if ((buffer != null) 
                            && (buffer.Data != null) 
                            && (buffer.Data.Length > 0))
                        {
                            // make a copy of the data array because its reference will be used over and over
                            // all the data processing is done on another thread so this leaves us clear to go back and read more
                            byte[] waveData = new byte[buffer.Data.Length];
                            // The copy is needed because this array is handed back to the device
                            // and overwritten on the next pass.
                            buffer.Data.CopyTo(waveData, 0);

                            // Consumers must lock the same list object when reading it.
                            lock (WaveInResultQueue)
                            {
                                if (WaveInResultQueue.Count > MAX_RESULT_QUEUE)
                                {
                                    _log.WriteVerbose("WaveInResultQueue.Count: {0}", WaveInResultQueue.Count);
                                }


                                // With MAX_RESULT_QUEUE at 100, clearing happens when 101
                                // recordings are waiting, so after the add the queue holds 1.
                                if (WaveInResultQueue.Count > MAX_RESULT_QUEUE)
                                {
                                    _log.WriteVerbose("WaveInResultQueue.Count reached maximum {0}.  Clearing queue.", WaveInResultQueue.Count);
                                    WaveInResultQueue.Clear();
                                }

                                if (_live)
                                {
                                    WaveInResultQueue.Add(waveData);
                                }

                                // Raised even when nothing was added during shutdown; a consumer
                                // may wake to an empty queue.
                                WaveInResultReady.Set();                                     
                            }
                        }

                        lock (_deviceLock)
                        {
                            if (_live)
                            {
                                // Buffers are requeued only while live, so none are handed to a device
                                // that is being reset.
                                advanceBuffer();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _log.WriteError("Audio exception in processFullBuffer: {0}", e.ToString());
                    }
                }
            }
        }

        // takes one pending filled buffer, if any (only the reader thread consumes)
        private bool takeFilledBuffer()
        {
            if (Thread.VolatileRead(ref _filledBufferCount) <= 0)
            {
                return false;
            }
            Interlocked.Decrement(ref _filledBufferCount);
            return true;
        }

        // creates buffer structures needed by waveInPrepareHeader
        private void prepareBuffers()
        {
            // bufferCount needs to be large to accommodate for empty buffers during our delay
            for (int i = 0; i < _buffers.Length; i++)
            {
                // data buffer for the raw wave data.
                byte[] buffer = new byte[_bufferSize];
                // pin the memory down (prevent GC from moving it), save a handle to it.
                GCHandle bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                // WaveHeader is needed by waveInPrepareHeader, specifies data buffer and its length.
                // the os will from hand over to our _WaveInProc which 
                // will then hand over to the our mikeThread to be processed
                WAVEHDR wh = new WAVEHDR();
                wh.lpData = bufferHandle.AddrOfPinnedObject();
                wh.dwBufferLength = (UInt32)(buffer.Length);
                wh.dwBytesRecorded = 0;
                wh.dwUser = IntPtr.Zero;
                wh.dwFlags = 0;
                wh.dwLoops = 0;
                wh.lpNext = IntPtr.Zero;
                wh.reserved = 0;


                // this header is dependent on the waveheader above
                GCHandle whh = GCHandle.Alloc(wh, GCHandleType.Pinned);

                int result = WaveMethods.waveInPrepareHeader(_wavDevHandle, whh.AddrOfPinnedObject(), Marshal.SizeOf(wh));
                if (result == WaveMethods.MMSYSERR_NOERROR)
                {
                    // save the headerHandle, dataHandle all in one place for later use
                    _buffers[i] = new BufferItem(ref whh, ref bufferHandle);
                }
                else
                {
                    _log.WriteError("Audio exception in prepareBuffers: waveInPrepareHeader: result: {0}", MMSYSERR.GetText(result));
                    // don't throw an exception here because there might be some buffers we can actually be useful.  Things might still work...
                }
            }

            return;
        }

        // advances the buffer, resetting it and then giving it back
        private void advanceBuffer()
        {
            // For example, with 100 buffers, index 99 wraps to 0 and buffer 99 is requeued at the
            // back of the device queue.
            int lastBuffer = _currentBuffer;

            // advance the current buffer
            _currentBuffer++;
            if (_currentBuffer >= _buffers.Length)
            {
                _currentBuffer = 0;
            }

            // add it back to the waveIn so that it gets filled before we get back around
            addBuffer(lastBuffer);
        }

        // adds any buffer, given its waveInPrepared
        private void addBuffer(int bufferIndex)
        {
            if (_buffers[bufferIndex] != null)
            {
                GCHandle whh = _buffers[bufferIndex].HeaderHandle;
                int headerSize = Marshal.SizeOf(_buffers[bufferIndex].Header);

                // add this buffer to the wave queue so that it will get filled
                int result = WaveMethods.waveInAddBuffer(_wavDevHandle, whh.AddrOfPinnedObject(), headerSize);
                if (result != WaveMethods.MMSYSERR_NOERROR)
                {
                    _log.WriteError("Audio exception in addBuffer: waveInAddBuffer: result: {0},  bufferIndex: {1} _currentBuffer: {2}", MMSYSERR.GetText(result), bufferIndex, _currentBuffer);
                    // In the constructor this propagates to the caller; from the reader thread it
                    // is caught and logged, and the loop keeps waiting.
                    throw new Exception(string.Format(UIText.Get("ErrFailedToOpenMike"), "waveInAddBuffer: " + MMSYSERR.GetText(result)));
                }
            }
        }

        // Holds our headers and data buffers needed for waveInPrepareHeader
        private class BufferItem
        {
            GCHandle _headerHandle;
            GCHandle _dataHandle;

            public BufferItem(ref GCHandle headerHandle, ref GCHandle dataHandle)
            {
                _headerHandle = headerHandle;
                _dataHandle = dataHandle;
            }

            public void Dispose()
            {
                _headerHandle.Free();
                _dataHandle.Free();
            }

            public GCHandle HeaderHandle
            {
                get
                {
                    return _headerHandle;
                }
            }

            public WAVEHDR Header
            {
                get
                {
                    // Unboxing returns a copy; it is only used here for its size.
                    return (WAVEHDR)_headerHandle.Target;
                }
            }

            public GCHandle DataHandle
            {
                get
                {
                    return _dataHandle;
                }
            }

            public byte[] Data
            {
                get
                {
                    return (byte[])_dataHandle.Target;
                }
            }
        }  
    }
}
