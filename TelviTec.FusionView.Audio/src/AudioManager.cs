/*
 * Captures 8 kHz mono 16-bit microphone audio, encodes it with the G711 class as a-law or u-law,
 * and sends it to a camera either as RTP packets over UDP with periodic RTCP reports or as chunks
 * of an HTTP long post. A singleton created by Initialize is driven by
 * StartSendingFromMikeToCamera. That call opens the mike, starts a half-second pulse timer and
 * launches a talking thread, which drains WaveIn's shared result queue and passes each
 * payload-sized slice to processPacket. The pulse runs on a timer thread and reads the sound
 * timestamps that processPacket writes, moving the mike through Initial, Starting, Active and
 * Lost. It reopens a silent mike while talking, and it closes the mike and itself five seconds
 * after StopSendingFromMikeToCamera. Separate volume methods mute, restore or maximise the wave
 * output volume without touching the stream.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Audio
{
    /// <summary>
    /// This class streams from the microphone into a codec and over RTP/UDP
    /// (or tunneled over HTTP) to a camera.  When talking stops it delays
    /// tearing down the connection to the microphone until a preset period
    /// of time expires.
    /// 
    /// To that end, this AudioManager class needs a timer to periodically
    /// evaluate the state of the mike.  That's the purpose of the AudioPulse.
    /// 
    /// In general, Audio works begins by using Open WaveIn() to open the mike.
    /// Then when a signal is heard from someone, the data is sent to the camera
    /// by way of a uLaw or aLaw codec, and over UDP/RTP to the speaker.
    /// 
    /// Five seconds after the Talk button is released, the mike is closed.
    /// 
    /// The AudioPulse is stopped if the connection is closed.
    /// 
    /// If you click one of the Talk to speaker the connection is opened
    /// and the Audio Pulse is started.
    /// 
    /// </summary>
    public class AudioManager
    {
        /// <summary>
        /// States the pulse assigns in on_eventAudioPulse. Each change is reported as localized
        /// text through EventAudioStateChanged.
        /// </summary>
        public enum MikeState
        {
            Initial,
            Starting,
            Active,
            Lost
        }

        /// <summary>
        /// Raised from the pulse thread with the localized state text, and only while _live is
        /// true.
        /// </summary>
        public event GenericEventHandler<string> EventAudioStateChanged;
        /// <summary>
        /// Private event fired by timerCallback. Its only subscriber, on_eventAudioPulse, is
        /// attached in the constructor.
        /// </summary>
        event GenericEventHandler _eventAudioPulse;

        /// <summary>
        /// Counts samples per packet. The raw slice taken from WaveIn is twice this because each
        /// 16-bit sample takes two bytes, and the RTP timestamp advances by this value for every
        /// packet.
        /// </summary>
        int _bytesInPayload = BYTES_IN_PAYLOAD;

        private const int DEFAULT_SENDER_ID = 12345678;

        private const int FREQUENCY = 8000;  //Audio Quality settings - 8000 is CCTV
        private const int BITS_PER_SAMPLE = 16;
        private const int MONO = 1;         // number of channels
        private const int PACKETS_IN_BUFFER = 2;    // track this value closely with _bytesInPayload

        /// <summary>
        /// With PACKETS_IN_BUFFER at 2, each WaveIn buffer is 256 × 2 × 2 = 1024 bytes, which the
        /// talking thread splits into two 512-byte raw payloads.
        /// </summary>
        private const int BYTES_IN_PAYLOAD = 256;

        private const int DEFAULT_RTP_PORT_ON_CAMERA = 20022;
        private const int DEFAULT_RTCP_PORT_ON_CAMERA = 20023;

        /// <summary>
        /// The pulse first fires 1000 ms after creation and then every 500 ms. Because the activity
        /// window is also 500 ms, a single silent tick is enough to turn Active into Lost.
        /// </summary>
        private const int TIMER_INTERVAL_IN_MILLISECONDS = 500;
        private const int MIKE_WARMUP_IN_MILLISECONDS = 1000;
        private const int MIKE_ACTIVE_IN_MILLISECONDS = 500;
        private const int MIKE_IDLE_IN_SECONDS = 5;

        Logger _log = Logger.GetInstance();

        string _cameraIpAddress = "";

        /// <summary>
        /// Singleton instance, set once by Initialize and returned by GetInstance.
        /// </summary>
        static AudioManager _audio;

        /// <summary>
        /// Both processPacket and createRtpHeader branch on this value, so the encoder and the
        /// header's second byte change together.
        /// </summary>
        int Codec = 1;    //value is 0 for aLaw and 1 for uLaw

        WaveIn _waveIn;
        UdpClient _udpClient;
        UdpClient _udpClientForRTCP;

        int _rtpPortOnCamera;
        int _rtcpPortOnCamera;

        int _senderId;
        /// <summary>
        /// Counts packets for the whole run and is never reset. Its low 16 bits become the RTP
        /// sequence number.
        /// </summary>
        uint _packetsSent;
        /// <summary>
        /// Reset at each Start. It drives when RTCP reports are sent and how much of the first
        /// traffic is logged.
        /// </summary>
        int _packetsSentDuringThisTalk;
        /// <summary>
        /// Packets since the last resetStatistics; the per-second rate is computed from this total.
        /// </summary>
        int _packetsDuringThisActivity;
        /// <summary>
        /// Holds the previous running total of activity packets between per-second samples, and
        /// briefly holds the difference.
        /// </summary>
        int _packetsDuringLastSecond;

        /// <summary>
        /// Set by Start and cleared by Stop or by a failed HTTP chunk. The talking thread loops
        /// while it is true, and the pulse only restarts the mike or raises state events while it
        /// is true.
        /// </summary>
        bool _live = false;
        /// <summary>
        /// Toggled on every 500 ms tick so that rate statistics run only once per second.
        /// </summary>
        bool _weAreAtFullSecond = true;
        /// <summary>
        /// Number of upcoming raw payloads that processPacket drops to thin the stream when the
        /// measured rate runs above 50 packets per second.
        /// </summary>
        int _skipFrames;

        Timer _audioPulse;
        TimerCallback _timerCallback;

        // Starting
        DateTime _startedWarmup;

        // Active
        DateTime _firstSoundFromMike;
        DateTime _lastSoundFromMike;

        // Lost
        DateTime _lastStopTalking;

        /// <summary>
        /// Written only by the pulse, openWaveIn, closeWaveIn and restartWaveIn.
        /// </summary>
        MikeState _mikeState;

        string _sMikeInitial;
        string _sMikeStarting;
        string _sMikeActive;
        string _sMikeLost;

        /// <summary>
        /// RTCP sender report and SDES are sent when the talk's packet count is a multiple of this
        /// value.
        /// </summary>
        int _oneRtcpPerNRtp;

        Thread _talkingThread;

        bool _useHttp;
        int _webPortOnCamera;
        int _virtualCameraId;

        /// <summary>
        /// Guards UnmuteAll so that it restores only a volume that MuteAll actually read.
        /// </summary>
        bool _volumeWasSaved;
        int _savedVolume;

        /// <summary>
        /// Loads the localized state labels once and picks a random RTP/RTCP sender id per
        /// instance. The pulse event handler is wired here, before any timer can fire.
        /// </summary>
        public AudioManager()
        {
            _log.WriteInfo("Initialized Audio");
            // Integer division gives 8000 / 256 = 31, and 31 × 5 = 155. At 256 samples (32 ms) per
            // packet, that is about one RTCP burst every 5 seconds of audio.
            _oneRtcpPerNRtp = ((FREQUENCY / _bytesInPayload) * 5);
            _sMikeInitial = UIText.Get("MikeInitial");
            _sMikeStarting = UIText.Get("MikeStarting");
            _sMikeActive = UIText.Get("MikeActive");
            _sMikeLost = UIText.Get("MikeLost");
            Random random = new Random();
            _senderId = random.Next();
            _timerCallback = new TimerCallback(timerCallback);
            _eventAudioPulse += on_eventAudioPulse;
        }

        /// <summary>
        /// Logs a failure when Initialize has not run yet, then returns _audio as it stands.
        /// </summary>
        public static AudioManager GetInstance()
        {
            if (_audio == null)
            {
                Logger.Fail("Audio: GetInstance called before Initialize.");
            }
            return _audio;
        }

        /// <summary>
        /// Double-checked creation under a lock on the type, so concurrent first calls build only
        /// one instance.
        /// </summary>
        public static void Initialize()
        {
            if (_audio == null)
            {
                lock (typeof(AudioManager))
                {
                    if (_audio == null)
                    {
                        _audio = new AudioManager();
                    }
                }
            }
        }
        
        public static bool IsInitialized
        {
            get
            {
                return _audio != null;
            }
        }

        /// <summary>
        /// Records the camera target, then either returns at once if already live or opens the
        /// mike, starts the pulse and starts a new talking thread. The returned text is the
        /// localized mike state, or the exception message with OK false.
        /// </summary>
        public ResultString StartSendingFromMikeToCamera(string cameraIPAddress, int audioOutputPort,
            bool isTunnelingRTSPOverHTTP, int webPort, bool isMegapixel, int virtualCameraId)
        {
            _cameraIpAddress = cameraIPAddress;
            _rtpPortOnCamera = audioOutputPort;
            _useHttp = isTunnelingRTSPOverHTTP;

            // A non-negative virtual camera id always forces the HTTP tunnel, because only that
            // path addresses the per-camera SDP name.
            if (virtualCameraId >= 0)
            {
                _useHttp = true;
            }

            _webPortOnCamera = webPort;
            _virtualCameraId = virtualCameraId;

            // start the countdown only when they let go of the Talk button.
            _lastStopTalking = DateTime.MinValue;
            // Stale buffers are discarded even when already live, so a repeated press does not
            // replay old audio.
            lock (WaveIn.WaveInResultQueue)
            {
                WaveIn.WaveInResultQueue.Clear();
            }
            // A second press while live keeps the existing thread and sockets and only refreshes
            // the target fields and the idle countdown.
            if (_live)
            {
                return new ResultString(true, "");
            }

            ResultString result = "";
            try
            {
                // The archiver is paused for the duration of the talk and resumed by
                // StopSendingFromMikeToCamera or by the catch below.
                UILogic.ClipManager.GetInstance().PauseArchiver = true;

                // The RTCP port is always derived as RTP + 1, for example 20022 → 20023.
                _rtcpPortOnCamera = _rtpPortOnCamera + 1;

                // Both sockets are created together and reused across talks. They are never closed
                // in this class.
                if (_udpClient == null)
                {
                    _udpClient = new UdpClient();
                    _udpClientForRTCP = new UdpClient();
                }

                _packetsSentDuringThisTalk = 0;
                // Each talk restarts the RTP clock from wall time rather than continuing the
                // previous talk's value.
                _rtpTimeStamp = calculateInitialRtpTimeStamp();

                // first time
                if (_audioPulse == null)
                {
                    // Created only when no pulse exists. After the idle close disposes it, the
                    // next talk creates it again.
                    _audioPulse = new Timer(_timerCallback, null,
                        MIKE_WARMUP_IN_MILLISECONDS, TIMER_INTERVAL_IN_MILLISECONDS);
                }

                resetStatistics();

                // open the mike
                openWaveIn();
                // openWaveIn does nothing when the mike is still open from a talk released less
                // than five seconds ago, so the state logged here may already be Active.
                _log.WriteInfo("Started talking to {0}, RTP: {1}, Mike State: {2}",
                    _cameraIpAddress, _rtpPortOnCamera, _mikeState.ToString());
                // Must be true before the thread starts, or talkingThreadLoop would exit
                // immediately.
                _live = true;
                result = mikeStateToString(_mikeState);
                result.OK = true;
                _talkingThread = new Thread(talkingThreadLoop);
                _talkingThread.IsBackground = true;
                _talkingThread.Name = "TalkingThread";
                _talkingThread.Priority = ThreadPriority.Highest;
                _talkingThread.Start();
            }
            catch (Exception e)
            {
                // On failure the archiver is resumed here, because Stop may never be called for a
                // talk that never started.
                _log.WriteInfo("Exception: {0}", e.Message);
                result = e.Message;
                result.OK = false;
                UILogic.ClipManager.GetInstance().PauseArchiver = false;
            }
            return result;
        }

        /// <summary>
        /// Ends the talk without closing the mike. The pulse closes the mike once more than five
        /// seconds have passed since _lastStopTalking.
        /// </summary>
        public void StopSendingFromMikeToCamera()
        {
            _log.WriteAction("Talk button released");
            if (_live)
            {
                _log.WriteInfo("Stopped talking to {0}", _cameraIpAddress);
            }
            _live = false;
            // Wakes the talking thread out of WaitOne so it sees _live false and leaves its loop,
            // closing the HTTP post if one is used.
            WaveIn.WaveInResultReady.Set();

            _lastStopTalking = DateTime.Now;
            UILogic.ClipManager.GetInstance().PauseArchiver = false;
            logStatistics();
        }

        /// <summary>
        /// Runs the normal stop, then closes the mike and the pulse at once instead of waiting for
        /// the idle countdown.
        /// </summary>
        public void StopSendingFromMikeToCameraImmediately()
        {
            _log.WriteVerbose("Stop talking without waiting for idleness.");
            StopSendingFromMikeToCamera();
            closeIdleWaveInAndStopPulse();
            _log.WriteVerbose("Stopped talking without waiting for idleness.");
        }

        /// <summary>
        /// Saves the current output volume before setting it to zero. A second call before
        /// UnmuteAll reads the already-muted level, so that level becomes the saved value.
        /// </summary>
        public void MuteAll()
        {
            _log.WriteAction("Mute All");

            int result = WaveMethods.waveOutGetVolume(new IntPtr(-1), out _savedVolume);

            if (result != 0)
            {
                _log.WriteError("waveOutGetVolume: {0}", result);
                return;
            }
            result = WaveMethods.waveOutSetVolume(new IntPtr(-1), 0);

            if (result != 0)
            {
                _log.WriteError("waveOutSetVolume: {0}", result);
            }
            // Set even if the zeroing call failed, because a volume was successfully read and can
            // still be restored.
            _volumeWasSaved = true;
            _log.WriteAction("Muted All.  The Volume was {0}", _savedVolume.ToString("X"));
        }

        /// <summary>
        /// Restores the saved volume once; the flag is cleared either way, so repeated calls are
        /// ignored until the next MuteAll.
        /// </summary>
        public void UnmuteAll()
        {
            if (_volumeWasSaved == true)
            {
                int result;

                _log.WriteAction("Unmute All to volume {0}", _savedVolume.ToString("X"));

                result = WaveMethods.waveOutSetVolume(new IntPtr(-1), _savedVolume);

                if (result != 0)
                {
                    _log.WriteError("waveOutSetVolume: {0}", result);
                }
            }
            else
            {
                _log.WriteAction("Unmute All called but we were not muted - request ignored.");
            }
            _volumeWasSaved = false;
        }

        public void SetFullVolume()
        {
            _log.WriteAction("SetFullVolume");
            // -1 sets every bit of the 32-bit volume value.
            int result = WaveMethods.waveOutSetVolume(new IntPtr(-1), -1);

            if (result != 0)
            {
                _log.WriteError("SetFullVolume: {0}", result);
            }
        }

        /// <summary>
        /// Only resets state and opens a new WaveIn when no mike is open. Warmup timing starts
        /// here, and the buffer size is 256 × 2 × 2 = 1024 bytes.
        /// </summary>
        void openWaveIn()
        {
            if (_waveIn == null)
            {
                _mikeState = MikeState.Initial;
                // reset state                
                _lastSoundFromMike = DateTime.MinValue;

                _startedWarmup = DateTime.Now;

                resetStatistics();
                _waveIn = new WaveIn(FREQUENCY, BITS_PER_SAMPLE, MONO, _bytesInPayload * 2 * PACKETS_IN_BUFFER);                                               
            }
        }

        /// <summary>
        /// Disposes the mike if open and returns the state to Initial. Clearing _startedWarmup
        /// stops isMikeStartingTooLong from firing while no mike exists.
        /// </summary>
        void closeWaveIn()
        {
            if (_waveIn != null)
            {
                _mikeState = MikeState.Initial;
                _waveIn.Dispose();
                _waveIn = null;

            }
            _startedWarmup = DateTime.MinValue;
            logStatistics();
        }

        /// <summary>
        /// Called by the pulse after five idle seconds or by the immediate stop. It closes the mike
        /// before stopping the timer and logs how long both took.
        /// </summary>
        void closeIdleWaveInAndStopPulse()
        {
            if (_audioPulse != null || _waveIn != null)
            {
                DateTime start = DateTime.Now;
                var startTicks = start.Ticks;
                closeWaveIn();
                stopTimer();

                DateTime after = DateTime.Now;
                var totalTicks = after.Ticks - startTicks;

                _log.WriteInfo("Audio: closed mike after {0} seconds of idleness. (took {1} ticks)",
                    MIKE_IDLE_IN_SECONDS, totalTicks);
            }
        }

        /// <summary>
        /// Used by the pulse when no sound arrives while still talking. It does nothing once the
        /// talk is over, and errors are only logged so the pulse keeps running.
        /// </summary>
        void restartWaveIn()
        {
            if (_live == false)
            {
                return;
            }
            DateTime start = DateTime.Now;
            var startTicks = start.Ticks;
            try
            {
                closeWaveIn();
                // Pauses 300 ms on the pulse thread between closing and reopening the device.
                Thread.Sleep(300);
                openWaveIn();
                _mikeState = MikeState.Initial;

                var ticks = DateTime.Now.Ticks - startTicks;
                _log.WriteInfo("Audio: had to restart mike (took {0} ticks)", ticks);
            }
            catch (Exception e)
            {
                _log.WriteError("Audio exception: failed to restart mike: {0}", e.ToString());
            }
        }
        /// <summary>
        /// Current RTP timestamp in 8 kHz sample units. Set at the start of each talk and advanced
        /// by createRtpHeader on every packet.
        /// </summary>
        uint _rtpTimeStamp;

        /// <summary>
        /// Converts wall time to 8 kHz ticks: milliseconds since 1970 × 1000 gives microseconds,
        /// then × 8000 / 1,000,000 gives samples. For example, 1.5 s gives 1,500,000 µs and 12,000
        /// samples.
        /// </summary>
        uint calculateInitialRtpTimeStamp()
        {
            double d = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            // expressed in us
            UInt64 ui64Usec = (UInt64)(d * 1000);
            // expressed in samples
            UInt64 ui64Temp = ui64Usec * FREQUENCY / 1000000;
            // The cast keeps only the low 32 bits, matching the 32-bit RTP timestamp field.
            uint timestamp = (uint)ui64Temp;
            return timestamp;
        }

        /// <summary>
        /// Builds the 12-byte RTP header: two fixed bytes, a 2-byte sequence number, a 4-byte
        /// timestamp and a 4-byte sender id, all big-endian. Each call stamps the current timestamp
        /// and then advances it by one payload of samples.
        /// </summary>
        byte[] createRtpHeader(int senderId, uint senderPacketNumber, int numberOfBytesInEachPayload)
        {
            ushort packetNumber = 0;
            uint localRtpTimeStamp = _rtpTimeStamp;

            // The sequence number wraps at 16 bits, so packet 65,537 is sent as 1.
            packetNumber = (ushort)senderPacketNumber;
            // The pre-advance value goes into this packet; the next packet gets a value 256
            // higher.
            _rtpTimeStamp += (uint)numberOfBytesInEachPayload;

            byte[] packetNumberBytes = BitConverter.GetBytes(packetNumber);
            byte[] rtpTimeStampBytes = BitConverter.GetBytes(localRtpTimeStamp);
            byte[] senderIdBytes = BitConverter.GetBytes(senderId);

            // BitConverter returns the host's little-endian order; reversing the bytes gives the
            // big-endian order RTP expects.
            Array.Reverse(packetNumberBytes);
            Array.Reverse(rtpTimeStampBytes);
            Array.Reverse(senderIdBytes);

            // Chosen from Codec so the header's second byte matches the encoder used in
            // processPacket.
            byte payloadType = 0x88;
            if (Codec == 1)
            {
                payloadType = 0x80;
            }

            byte[] header = new byte[]
			{ 
				0x80,
				payloadType
            };

            header = Utilities.Util.AppendBytes(header, packetNumberBytes);
            header = Utilities.Util.AppendBytes(header, rtpTimeStampBytes);
            header = Utilities.Util.AppendBytes(header, senderIdBytes);
            return header;
        }

        /// <summary>
        /// Builds a 28-byte RTCP sender report: a 4-byte header, sender id, 8-byte NTP time, RTP
        /// time and packet count, and a final word repeating the RTP time value. The length field 6
        /// equals 28 / 4 − 1.
        /// </summary>
        byte[] createRtcpSenderReportPacket(int senderId, UInt32 senderPacketCount, int numberOfBytesInEachPayload)
        {
            byte[] senderReport = new byte[]
			{ 
				0x80, 0xc8, // 0x80 - RTCP version with no padding and zero reception reports, 0xc8 type SR
				0x00, 0x06, // length
			};

            byte[] senderIdBytes = BitConverter.GetBytes(senderId);
            Array.Reverse(senderIdBytes);

            byte[] ntpTimeStamp = createNtpTimestamp();

            UInt32 rtpTimeStamp = 0;
            // Derived from the packet count, for example 310 packets × 256 = 79,360.
            rtpTimeStamp = (UInt32)(senderPacketCount * numberOfBytesInEachPayload);
            byte[] rtpTimeStampBytes = BitConverter.GetBytes(rtpTimeStamp);
            Array.Reverse(rtpTimeStampBytes);

            byte[] senderPacketCountBytes = BitConverter.GetBytes(senderPacketCount);
            Array.Reverse(senderPacketCountBytes);

            senderReport = Utilities.Util.AppendBytes(senderReport, senderIdBytes);
            senderReport = Utilities.Util.AppendBytes(senderReport, ntpTimeStamp);
            senderReport = Utilities.Util.AppendBytes(senderReport, rtpTimeStampBytes);
            senderReport = Utilities.Util.AppendBytes(senderReport, senderPacketCountBytes);
            // number of bytes is number of packets * number of bytes in payload
            senderReport = Utilities.Util.AppendBytes(senderReport, rtpTimeStampBytes);
            return senderReport;
        }

        /// <summary>
        /// Builds an 8-byte receiver report with no report blocks; its length field 1 equals 8 / 4
        /// − 1.
        /// </summary>
        byte[] createRtcpReceiverReportPacket(int senderId)
        {
            byte[] senderIdBytes = BitConverter.GetBytes(senderId);
            Array.Reverse(senderIdBytes);          

            byte[] senderReport = new byte[]
			{ 
				0x80, 0xc9, // 0x80 - RTCP version with no padding and zero reception reports, 0xc9 type RR
				0x00, 0x01, // length
			};

            senderReport = Utilities.Util.AppendBytes(senderReport, senderIdBytes);

            return senderReport;
        }

        /// <summary>
        /// Builds a 28-byte SDES packet: a 4-byte header, sender id, a one-byte item type, a
        /// one-byte length, 14 name bytes and 4 pad bytes. The length field 6 equals 28 / 4 − 1,
        /// which stays true only while the name is 14 bytes long.
        /// </summary>
        byte[] createRtcpSenderDescriptionPacket(int senderId)
        {
            byte[] senderIdBytes = BitConverter.GetBytes(senderId);

            byte[] nameTypeID = new byte[] {1}; // name
            string name = "root@127.0.0.1";
            byte[] nameBytes = UTF8Encoding.UTF8.GetBytes(name);

            byte[] nameLength = BitConverter.GetBytes(nameBytes.Length);

            byte[] pad = new byte[4];
            byte[] senderControl = new byte[]
			{ 
				129, 202, // 129 - RTCP version with no padding and one chunk, 202 type SDES
				0x00, 0x6,  // length
			};

            senderControl = Utilities.Util.AppendBytes(senderControl, senderIdBytes);
            senderControl = Utilities.Util.AppendBytes(senderControl, nameTypeID);
            // Only the first byte of the four-byte count is appended, so the name must stay under
            // 256 bytes.
            senderControl = Utilities.Util.AppendBytes(senderControl, Utilities.Util.Subarray(nameLength, 0, 1));
            senderControl = Utilities.Util.AppendBytes(senderControl, nameBytes);
            // Zero bytes end the item list and fill the packet out to a 32-bit boundary.
            senderControl = Utilities.Util.AppendBytes(senderControl, pad);

            return senderControl;
        }

        /// <summary>
        /// This is from RFC 3550, near page 12.  The timestamp counts from 1900.
        /// </summary>
        /// <returns></returns>
        byte[] createNtpTimestamp()
        {
            // Builds the 8-byte NTP time from local time: whole seconds since 1900 in the first
            // word and the fraction in the second, both big-endian.
            DateTime otherEpoch = new DateTime(1900, 1, 1);

            TimeSpan timeSinceOtherEpoch = DateTime.Now - otherEpoch;

            // timestamp the number of seconds passed in the most significant 32 bits

            Int64 ntpSeconds = (Int64)timeSinceOtherEpoch.TotalSeconds;
            // The fractional part of a second, always in the range 0 to 1.
            double remainingSeconds = timeSinceOtherEpoch.TotalSeconds - ntpSeconds;

            // timestamp the number of microseconds passed, shifted 12 bits
            Int64 ntpFraction = (Int64)(remainingSeconds * 1000000);
            // Microseconds × 4096 fits the 32-bit fraction word, since 999,999 × 4096 =
            // 4,095,995,904, which is below 2^32.
            ntpFraction <<= 12;

            byte[] secondsBytes = BitConverter.GetBytes(ntpSeconds);
            byte[] fractionBytes = BitConverter.GetBytes(ntpFraction);
            // Only the low four bytes of each 64-bit value are kept and then reversed to
            // big-endian.
            byte[] secondsWord = Utilities.Util.Subarray(secondsBytes, 0, 4);
            byte[] fractionWord = Utilities.Util.Subarray(fractionBytes, 0, 4);
            Array.Reverse(secondsWord);
            Array.Reverse(fractionWord);
            byte[] bytes = Utilities.Util.AppendBytes(secondsWord, fractionWord);
            return bytes;
        }

        /// <summary>
        /// Maps a state to its localized label, falling back to an empty string for any value
        /// outside the four cases.
        /// </summary>
        string mikeStateToString(MikeState mikeState)
        {
            string strMikeState = "";
            switch (mikeState)
            {
                case MikeState.Initial:
                    strMikeState = _sMikeInitial;
                    break;
                case MikeState.Starting:
                    strMikeState = _sMikeStarting;
                    break;
                case MikeState.Active:
                    strMikeState = _sMikeActive;
                    break;
                case MikeState.Lost:
                    strMikeState = _sMikeLost;
                    break;
            }

            return strMikeState;
        }

        bool isMikeIdleTooLong() // true if talking stopped over 5 seconds ago
        {
            if (_lastStopTalking != DateTime.MinValue)
            {
                // Counts only after Stop set the timestamp, because Start resets it to MinValue
                // and so cancels a pending countdown.
                return (DateTime.Now - _lastStopTalking).TotalSeconds > MIKE_IDLE_IN_SECONDS;
            }
            return false;
        }

        /// <summary>
        /// Sound counts as recent when processPacket stamped it no more than 500 ms ago, which is
        /// one pulse interval.
        /// </summary>
        bool isMikeActive() // true if it has had sound recently            
        {
            if (_lastSoundFromMike != DateTime.MinValue)
            {
                return (DateTime.Now - _lastSoundFromMike).TotalMilliseconds <= MIKE_ACTIVE_IN_MILLISECONDS;
            }
            return false;
        }

        /// <summary>
        /// MinValue means no warmup is running; both closeWaveIn and the move to Active clear it.
        /// </summary>
        bool isMikeStartingTooLong() // true if it has been warming up for over 1 second
        {
            if (_startedWarmup != DateTime.MinValue)
            {
                return (DateTime.Now - _startedWarmup).TotalMilliseconds > MIKE_WARMUP_IN_MILLISECONDS;
            }
            return false;
        }

        void stopTimer()
        {
            if (_audioPulse != null)
            {
                // Disabling the timer before disposing it stops further ticks from being
                // scheduled.
                _audioPulse.Change(Timeout.Infinite, Timeout.Infinite);
                _audioPulse.Dispose();
                _audioPulse = null;

                {
                    _log.WriteInfo("Audio Pulse stopped");
                }
            }
        }

        /// <summary>
        /// Starts a new activity window for the statistics. It leaves _lastSoundFromMike and the
        /// per-second baseline untouched.
        /// </summary>
        private void resetStatistics()
        {
            _firstSoundFromMike = DateTime.MinValue;
            _packetsDuringThisActivity = 0;
            _weAreAtFullSecond = true;
        }

        /// <summary>
        /// Logs the average gap between packets over the activity window. For example, 3100 ms of
        /// sound over 100 packets gives 31 ms per packet; zero packets leaves the average at 0.
        /// </summary>
        private void logStatistics()
        {
            double totalMilliseconds = 0;
            double millisecondsForAveragePacket = 0;
            TimeSpan msecs;

            if (_firstSoundFromMike != DateTime.MinValue && _lastSoundFromMike != DateTime.MinValue)
            {
                msecs = (_lastSoundFromMike - _firstSoundFromMike);
                totalMilliseconds = msecs.TotalMilliseconds;
            }
            
            if (_packetsDuringThisActivity > 0)
            {
                millisecondsForAveragePacket = totalMilliseconds / _packetsDuringThisActivity;
            }

            _log.WriteVerbose("Audio statistics: ave msec between: {0}, active msec: {1}, Activity packets: {2}, Talk packets: {3}, packets Sent: {4}",
               millisecondsForAveragePacket.ToString("N"),
               totalMilliseconds.ToString("N"),
               _packetsDuringThisActivity.ToString("N"),
               _packetsSentDuringThisTalk.ToString("N"),
               _packetsSent.ToString("N"));
        }
        /// <summary>
        /// Runs on every tick but skips every other one, so the rate is sampled about once per
        /// second. When the running average exceeds 50 packets per second, it sets a number of
        /// frames to drop.
        /// </summary>
        private void logStatisticsForLastSecond()
        {
            if (!_live)
            {
                return;
            }
            if (!_weAreAtFullSecond)
            {
                _weAreAtFullSecond = true;
                return;
            }
            // Turns the stored previous total into a one-second delta, for example a current total
            // of 131 minus a stored 100 gives 31.
            _packetsDuringLastSecond = _packetsDuringThisActivity - _packetsDuringLastSecond;

            // Before any sound arrives, _firstSoundFromMike is MinValue, so the span is huge and
            // the average stays near zero.
            double totalSeconds = (DateTime.Now - _firstSoundFromMike).TotalSeconds;
            double averagePacketsPerSecond;

            if (totalSeconds > 0 && _packetsDuringLastSecond > 0)
            {
                averagePacketsPerSecond = 0.0;
                averagePacketsPerSecond = ((double)_packetsDuringThisActivity) / totalSeconds;
                _log.WriteVerbose("Packets during last second: {0}, average: {1}", _packetsDuringLastSecond, averagePacketsPerSecond);
                if (averagePacketsPerSecond > 50.0)
                {
                    // The drop count is at least 3. An average of 62.5 gives (int)63.5 − 50 = 13,
                    // and an average of 50.2 gives 1, which is raised to 3.
                    _skipFrames = Math.Max((int)(averagePacketsPerSecond + 1) - 50, 3);
                }
            }

            // Stores the running total again as the baseline for the next sample.
            _packetsDuringLastSecond = _packetsDuringThisActivity;
            _weAreAtFullSecond = false;
        }
        
        // this timer fires every half second to evaluate the state of the mike
        private void timerCallback(object state)
        {
            // Forwards the timer tick to on_eventAudioPulse on the timer's thread.
            EventsHelper.Fire(_eventAudioPulse);
        }

        /// <summary>
        /// One tick of the mike state machine: it updates statistics, closes everything after five
        /// idle seconds, derives the new state from sound recency and warmup time, and then either
        /// reports a change or restarts a mike that stayed silent.
        /// </summary>
        void on_eventAudioPulse()
        {
            // Runs before the idle check, but returns at once when not live.
            logStatisticsForLastSecond();

             // if 5 seconds of idleness has passed, kill it!
            if (isMikeIdleTooLong())
            {
                // Returns here because the timer was just disposed and the mike closed.
                closeIdleWaveInAndStopPulse();
                return;
            }

            // remember old state
            MikeState oldMikeState = _mikeState;

            // default value
            MikeState newMikeState = _mikeState;

            // begin evaluation of this tick

            if (isMikeActive()) // if there was recent sound, we're Active
            {
                // Any recent sound wins over every other rule, and clearing the warmup stops any
                // further restart for slow startup.
                newMikeState = MikeState.Active;
                _startedWarmup = DateTime.MinValue;
            }
            else if (oldMikeState == MikeState.Initial && !isMikeActive()) // silence means we're starting
            {
                // The first silent tick after opening moves Initial to Starting.
                newMikeState = MikeState.Starting;
            }
            else if (oldMikeState == MikeState.Starting && isMikeStartingTooLong())  // we lost it during start
            {
                // Starting stays Starting, so the unchanged-state branch below restarts the mike
                // once warmup passes 1000 ms.
                newMikeState = MikeState.Starting;
            }
            else if (oldMikeState == MikeState.Active && !isMikeActive()) // began being active but we lost it
            {
                // Active becomes Lost after one tick without sound inside the 500 ms window.
                newMikeState = MikeState.Lost;
            }
            else if (oldMikeState == MikeState.Lost && !isMikeActive()) // lost for some time
            {
                newMikeState = MikeState.Lost;
            }

            // we've got our new state, now save it
            _mikeState = newMikeState;

            // Logs statistics on every tick spent in Lost, not just on entering it.
            if (_mikeState == MikeState.Lost)
            {
                logStatistics();
            }

            // end evaluation of this tick
            if (oldMikeState != newMikeState) // if we changed state, notify the controls
            {
                _log.WriteInfo("Audio State: {0}", mikeStateToString(newMikeState));

                // State changes after release are logged but not sent to listeners.
                if (_live)
                {
                    EventsHelper.Fire(EventAudioStateChanged, mikeStateToString(newMikeState));
                }
            }
            else // no change in state, but....
            {
                // No sound more than 1000 ms after opening: the mike is reopened, which returns it
                // to Initial with a fresh warmup time. restartWaveIn does nothing once the talk is
                // over.
                if (newMikeState == MikeState.Starting && isMikeStartingTooLong()) // start over if we didn't get any sounds at all during
                {
                    restartWaveIn();
                    return;
                }		

                // A second silent tick in Lost reopens the mike while the talk continues.
                if (newMikeState == MikeState.Lost && !isMikeActive()) // if we lost it, try to bring it back, we're still talking...
                {
                    restartWaveIn();                                                
                    return;
                }				
            }		
        }

        /// <summary>
        /// Runs on its own high-priority thread for one talk. It optionally opens the HTTP long
        /// post, then waits on WaveIn's event, takes one buffer at a time from the shared queue
        /// under its lock, and slices it into raw payloads for processPacket.
        /// </summary>
        void talkingThreadLoop()
        {
            if (_useHttp)
            {            
                const string sdp = "audio.sdp";
                string popString = sdp;
                // Virtual cameras use a per-id SDP name, for example id 3 becomes "audio3.sdp".
                if (_virtualCameraId >= 0)
                {
                    popString = "audio" + _virtualCameraId + ".sdp";
                }

                string result = UIHttp.OpenLongPost(_cameraIpAddress, _webPortOnCamera, popString);
                // A non-empty result means the post failed; the thread ends without sending, while
                // _live stays as it was.
                if (result != "")
                {
                    return;
                }
            }

            while (_live == true)
            {
                byte[] waveInBuffer = null;
                byte[] payload = null;

                // Blocks until WaveIn queues a buffer or Stop sets the event. _live is checked
                // again afterwards because Stop also wakes this wait.
                WaveIn.WaveInResultReady.WaitOne();                
                if (_live == true)
                {                
                    lock (WaveIn.WaveInResultQueue)
                    {
                        if (WaveIn.WaveInResultQueue.Count > 0)
                        {
                            waveInBuffer = WaveIn.WaveInResultQueue[0];
                            WaveIn.WaveInResultQueue.RemoveAt(0);                            
                            // Signals for buffers queued together merge into one; wake again for the rest.
                            if (WaveIn.WaveInResultQueue.Count > 0)
                            {
                                WaveIn.WaveInResultReady.Set();
                            }
                        }
                    }
                }

                if (waveInBuffer != null)
                {
                    // A raw payload is 512 bytes. A 1024-byte buffer gives two payloads with no
                    // remainder.
                    int rawPayloadSize = _bytesInPayload * 2;
                    int remainder = waveInBuffer.Length % rawPayloadSize;
                    int numberOfPayloads = waveInBuffer.Length / rawPayloadSize;

                    // Any size that is not a whole number of payloads, or more than 25 of them
                    // (12,800 bytes), is logged and ends the thread.
                    if (remainder != 0 || numberOfPayloads < 1 || numberOfPayloads > 25)
                    {
                        _log.WriteError("Buffer from WaveIn is: {0} but unencoded payload is: {1}",
                           waveInBuffer.Length, rawPayloadSize);
                        return;
                    }

                    // Checks _live per slice so that a failed HTTP chunk or a Stop cuts off the
                    // rest of the buffer.
                    for (int i = 0; _live == true && i < numberOfPayloads; ++i)
                    {
                        payload = Utilities.Util.Subarray(waveInBuffer, i * rawPayloadSize, rawPayloadSize);

                        processPacket(payload);
                    }
                }
            }

            // Reached after the loop ends, either through Stop or because processPacket cleared
            // _live on a chunk failure.
            if (_useHttp)
            {
                UIHttp.CloseLongPost();
            }
        }

        /// <summary>
        /// Handles one 512-byte raw payload: it may drop it for throttling, stamps the sound times
        /// the pulse reads, encodes it, sends RTCP on every 155th packet of the talk (UDP only),
        /// then sends the RTP packet over UDP or HTTP and advances the counters.
        /// </summary>
        private void processPacket(byte[] buffer)
        {
            // Dropped payloads neither mark sound nor advance the RTP timestamp or counters.
            if (_skipFrames > 0)
            {
                _skipFrames--;
                return;
            }

            // Written on the talking thread and read by the pulse thread to decide between Active
            // and Lost.
            _lastSoundFromMike = DateTime.Now;
            // logging stuff
            if (_firstSoundFromMike == DateTime.MinValue)   // save the time we first heard a signal
            {
                _firstSoundFromMike = DateTime.Now;
                if (_startedWarmup != DateTime.MinValue)
                {
                    double timeSinceStarted = (_firstSoundFromMike - _startedWarmup).TotalMilliseconds;
                    _log.WriteVerbose("First Sound from Mike came after {0} milliseconds", timeSinceStarted);
                }
            }

            // Runs after the sound timestamp is set, so even an empty buffer counts as activity.
            if (buffer == null || buffer.Length <= 0)
            {
                _log.WriteError("Audio exception in AudioManager.on_WaveIn_BufferFull: buffer is empty");
                return;
            }

            bool closed = false;

            // write to the output socket
            if (( _live == true ) && (buffer != null))
            {
                // encode the bytes using the the G711 class
                byte[] encodedBuffer = null;
                // With Codec at any value other than 0 or 1, encodedBuffer stays null and the RTP
                // packet is built without a payload.
                if (Codec == 0)
                {
                    encodedBuffer = G711.Encode_aLaw(buffer, 0, buffer.Length);
                }
                else if (Codec == 1)
                {
                    encodedBuffer = G711.Encode_uLaw(buffer, 0, buffer.Length);
                }

                // handle the RTCP portion
                if (_udpClientForRTCP != null)
                {
                    // True on packet 0 of every talk, so each talk opens with a sender report and
                    // SDES, then again at 155, 310 and so on.
                    if (_packetsSentDuringThisTalk % _oneRtcpPerNRtp == 0)
                    {
                        byte[] reportData = createRtcpSenderReportPacket(_senderId, _packetsSent, _bytesInPayload);
                        byte[] senderData = createRtcpSenderDescriptionPacket(_senderId);
                        byte[] rtcpData = Utilities.Util.AppendBytes(reportData, senderData);

                        try
                        {
                            // RTCP is never sent through the HTTP tunnel.
                            if (!closed && !_useHttp)
                            {
                                int transferred = _udpClientForRTCP.Send(rtcpData, rtcpData.Length, _cameraIpAddress, _rtcpPortOnCamera);
                                if (transferred != rtcpData.Length)
                                {
                                    _log.WriteVerbose("RTCP: sent {0} transferred {1}", rtcpData.Length, transferred);
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            _log.WriteError("Audio exception in AudioManager.on_WaveIn_BufferFull: Send RTCP: {0}", e.ToString());
                            if (rtcpData == null)
                            {
                                _log.WriteError(" --- rtcpData is null");
                            }
                            if (_cameraIpAddress == null)
                            {
                                _log.WriteError(" --- _cameraIpAddress is null");
                            }
                        }

                        // Logs only the first three RTCP bursts of a talk, at packets 0, 155 and
                        // 310.
                        if (_packetsSentDuringThisTalk / _oneRtcpPerNRtp < 3)
                        {
                            _log.WriteVerbose("SR:  {0}", Utilities.Util.FormatBytes(reportData));
                            _log.WriteVerbose("SDES {0}", Utilities.Util.FormatBytes(senderData));
                        }
                    }
                }

                if (_udpClient != null)
                {
                    // Uses the run-wide count, so sequence numbers continue across talks even
                    // though the timestamp restarts.
                    byte[] header = createRtpHeader(_senderId, _packetsSent, _bytesInPayload);
                    byte[] rtpBuffer = Utilities.Util.AppendBytes(header, encodedBuffer);

                    try
                    {
                        // Audio data is tunneled via HTTP or sent as UDP packets to the camera.
                        if (!closed)
                        {
                            if (_useHttp)
                            {
                                // A failed chunk stops the talk by clearing _live and returns
                                // before the counters advance.
                                string result = UIHttp.SendChunk(rtpBuffer);
                                if (result != "")
                                {
                                    _live = false;
                                    return; // turn off mike
                                }
                            }
                            else
                            {
                                // Send errors are caught and logged below, so one bad packet does
                                // not stop the talk.
                                int transferred = _udpClient.Send(rtpBuffer, rtpBuffer.Length, _cameraIpAddress, _rtpPortOnCamera);
                                if (transferred != rtpBuffer.Length)
                                {
                                    _log.WriteVerbose("Payload: sent {0} transferred {1}", rtpBuffer.Length, transferred);
                                }
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        _log.WriteError("Audio exception in AudioManager.on_WaveIn_BufferFull: Send RTP: {0}", e.ToString());
                        if (rtpBuffer == null)
                        {
                            _log.WriteError(" --- rtpBuffer is null");
                        }
                        if (_cameraIpAddress == null)
                        {
                            _log.WriteError(" --- _cameraIpAddress is null");
                        }
                    }
                    // Logs the first two RTP packets of each of the first three RTCP periods.
                    if (_packetsSentDuringThisTalk / _oneRtcpPerNRtp < 3 && _packetsSentDuringThisTalk % _oneRtcpPerNRtp < 2)
                    {
                        _log.WriteVerbose("RTP: {0}", Utilities.Util.FormatBytes(rtpBuffer));
                    }
                }
                // Counted even when the send threw, since the exception was caught above.
                _packetsSentDuringThisTalk++;
                _packetsSent++; // track this in the overall run
                _packetsDuringThisActivity++;
            }
        }
    }
}
