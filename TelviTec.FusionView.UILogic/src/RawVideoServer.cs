/*
 * A server-camera type that carries an array of raw channels, a separate channel count and a slot
 * id, and keeps them consistent through cloning, copying, comparison and SOI updates. Clone and
 * CreateFrom both build a fresh instance, call the inherited UpdateFrom, and then set the channel
 * fields themselves. updateFrom rebuilds every channel from the source. UpdateSoisFrom only pushes
 * SOI data into existing channels, and it refuses a source of another type or another channel
 * count. NumChannels is stored apart from the array length, and ChannelIDs is driven by the count.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class RawVideoServer : ServerCamera
    {
        public const int MAX_CHANNELS = 4;
        int _numChannels = 0;
        /// <summary>
        /// The array starts with MAX_CHANNELS slots, all null. updateFrom may replace it with an
        /// array sized to the source.
        /// </summary>
        RawChannel [] _channels = new RawChannel[MAX_CHANNELS];
        int _slotId = -1;

        public RawVideoServer()
        {
            // Paired with the finalizer's Remove, so the counter tracks instances that have been
            // created but not yet finalized.
            ObjectCounter.Add("RawVideoServer");
        }

        ~RawVideoServer()
        {
            ObjectCounter.Remove("RawVideoServer");
        }

        public int NumChannels 
        { 
            get {return _numChannels;}
            set { _numChannels = value; }
        }
        public RawChannel[] Channels { get { return _channels; } }
        public List<ServerViqID> ChannelIDs
        {
            get
            {
                List<ServerViqID> viqIds = new List<ServerViqID>();
                // Each ID is a clone of the inherited id with channelId set to the loop index as a
                // string. With NumChannels 3 the IDs get channel ids "0", "1" and "2". The count,
                // not the array length, decides how many are made.
                for (int i = 0; i < NumChannels; i++)
                {
                    ServerViqID ID = id.Clone();
                    ID.channelId = i.ToString();
                    viqIds.Add(ID);
                }
                return viqIds;
            }
        }
        public int SlotId
        {
            set { _slotId = value; }
            get { return _slotId; }
        }

        public override ServerCamera Clone()
        {
            RawVideoServer newCam = new RawVideoServer();
            newCam.UpdateFrom(this);

            // These assignments come after UpdateFrom, so they are what the clone keeps. Each
            // non-null channel is cloned and null slots stay null.
            newCam._numChannels = NumChannels;
            if (_channels != null)
            {
                newCam._channels = new RawChannel[_channels.Length];
                for (int i = 0 ; i < _channels.Length ; i ++)
                {
                    newCam._channels[i] = _channels[i] == null ? null : _channels[i].Clone() as RawChannel;
                }
            }

            newCam._slotId = _slotId;

            return newCam;
        }

        public override void UpdateSoisFrom(ServerCamera other)
        {
            if (!(other is RawVideoServer))
            {
                Logger.Fail("UpdateSoisFrom: id = {0}: source is not a RawVideoServer", id.ToStringShort());
                return;
            }

            RawVideoServer otherServer = other as RawVideoServer;

            // For a RawVideoServer, we require the number of channels to match across the set of related add/update/remove calls.
            if (this.Channels.Length != otherServer.Channels.Length)
            {
                Logger.Fail("UpdateSoisFrom: id = {0}: number of channels {1} doesn't match number in source {2}", id.ToStringShort(), this.Channels.Length, otherServer.Channels.Length);
                return;
            }

            // A slot that is null on either side is skipped, so only channels present in both
            // servers receive SOI data.
            for (int i = 0; i < otherServer.Channels.Length; i++)
            {
                if (this.Channels[i] != null && otherServer.Channels[i] != null)
                {
                    this.Channels[i].UpdateSoisFrom(otherServer.Channels[i]);
                }
            }
        }

        protected override void updateFrom(ServerCamera other)
        {
            base.updateFrom(other);

            RawVideoServer otherServer = other as RawVideoServer;
            if (otherServer == null)
            {
                return;
            }

            // _numChannels changes only when the array is resized. When the lengths already match,
            // it keeps its current value.
            if (this.Channels.Length != otherServer.Channels.Length)
            {
                _numChannels = otherServer.Channels.Length;
                _channels = new RawChannel[_numChannels];
            }

            for (int i = 0; i < otherServer.Channels.Length; i++)
            {
                // Every slot gets a new RawChannel updated from the source, so no channel object
                // is shared with the source.
                this.Channels[i] = new RawChannel();
                this.Channels[i].UpdateFrom(otherServer.Channels[i]);
            }

            _slotId = otherServer._slotId;
        }

        protected override bool isEqual(ServerCamera other)
        {
            RawVideoServer rvi = other as RawVideoServer;
            bool equal = base.isEqual(rvi);

            if (equal)
            {
                if (this.NumChannels != rvi.NumChannels)
                {
                    return false;
                }

                if (this.Channels.Length != rvi.Channels.Length)
                {
                    return false;
                }

                for (int i = 0; i < rvi.Channels.Length; i++)
                {
                    // Two null slots count as equal. A null slot against a non-null one does not.
                    if (this.Channels[i] == null ? rvi.Channels[i] != null : !this.Channels[i].IsEqual(rvi.Channels[i]))
                    {
                        return false;
                    }
                }

                if (this.SlotId != rvi.SlotId)
                {
                    return false;
                }
            }

            return equal;
        }

        public static RawVideoServer CreateFrom( ServerCamera other )
        {
            if( other != null )
            {
                RawVideoServer imViq = new RawVideoServer();
                // Copies the source's inherited state through UpdateFrom, then sets the count to
                // MAX_CHANNELS (4) whatever the source had.
                imViq.UpdateFrom( other );
                imViq._numChannels = RawVideoServer.MAX_CHANNELS;        // IM always have 4 channels
                return imViq;
            }
            else
            {
                return null;
            }
        }
    }

}
