/*
 * Represents one channel of a ServerCamera, adding a channel number, an enabled flag, a resolution
 * and an IP-input flag. Clone and CreateFrom both build a fresh RawChannel and fill it through
 * UpdateFrom, whose override copies the base state and then the channel fields. Equality compares
 * the base state plus the channel number, enabled flag and resolution.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class RawChannel : ServerCamera
    {
        #region Constructor

        /// <summary>
        /// The constructor calls ObjectCounter.Add and the finalizer calls ObjectCounter.Remove,
        /// both with the same "RawChannel" name, so the two stay paired.
        /// </summary>
        public RawChannel()
        {
            ObjectCounter.Add("RawChannel");
        }

        ~RawChannel()
        {
            ObjectCounter.Remove("RawChannel");
        }

        #endregion Constructor

        #region Properties

        public int Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }
        private int _channel = 1;

        /// <summary>
        /// When IsVersion("4.3.0", "") is false, the getter returns true whatever _isEnabled holds;
        /// only when it is true does the stored flag decide.
        /// </summary>
        public bool IsEnabled
        {
            // Channels are enabled by default
            get { return !IsVersion("4.3.0", "") || _isEnabled; }
            set { _isEnabled = value; }
        }
        private bool _isEnabled = true;

        public int ResolutionWidth
        {
            get { return _resolutionWidth; }
            set { _resolutionWidth = value; }
        }
        private int _resolutionWidth = 0;

        public int ResolutionHeight
        {
            get { return _resolutionHeight; }
            set { _resolutionHeight = value; }
        }
        private int _resolutionHeight = 0;

        /// <summary>The device's PSIA input of this channel is an IP input, an IP camera attached or not.</summary>
        public bool IsIpInput { get; set; }

        #endregion Properties

        #region Methods

        public override ServerCamera Clone()
        {
            RawChannel newChannel = new RawChannel();
            newChannel.UpdateFrom(this);
            return newChannel;
        }

        protected override void updateFrom(ServerCamera other)
        {
            base.updateFrom(other);
            // A source that is not a RawChannel copies only the base state, so the channel fields
            // keep their defaults: channel 1, enabled, resolution 0 by 0.
            RawChannel otherChannel = other as RawChannel;
            if (otherChannel != null)
            {
                _channel = otherChannel._channel;
                _isEnabled = otherChannel._isEnabled;
                _resolutionWidth = otherChannel._resolutionWidth;
                _resolutionHeight = otherChannel._resolutionHeight;
                IsIpInput = otherChannel.IsIpInput;
            }
        }

        protected override bool isEqual(ServerCamera other)
        {
            RawChannel otherChannel = other as RawChannel;
            // Base fields, channel number, enabled state and resolution take part in equality.
            // A non-RawChannel argument reaches the base as null.
            bool isEqual = base.isEqual(otherChannel);
            if (isEqual && otherChannel != null)
            {
                // IsIpInput is copied by updateFrom but takes no part in this comparison.
                isEqual = _channel == otherChannel._channel
                    && _isEnabled == otherChannel._isEnabled
                    && _resolutionWidth == otherChannel._resolutionWidth
                    && _resolutionHeight == otherChannel._resolutionHeight;
            }
            return isEqual;
        }

        public static RawChannel CreateFrom(ServerCamera other)
        {
            // A null source gives null, and any other ServerCamera becomes a new RawChannel.
            if (other != null)
            {
                RawChannel newChannel = new RawChannel();
                newChannel.UpdateFrom(other);
                return newChannel;
            }
            return null;
        }

        #endregion Methods
    }
}
