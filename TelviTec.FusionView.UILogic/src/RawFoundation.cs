/*
 * Makes RawFoundation a ServerCamera subtype that adds no instance data of its own. Cloning,
 * creation from another camera and updating all go through the base UpdateFrom. Every construction
 * and every finalization reports to ObjectCounter under the same "RawFoundation" key.
 */
using System.Collections.Generic;

using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
	// a "foundation" is really just a fancy name for a ServerCamera
    public class RawFoundation : ServerCamera
    {
        public const int MAX_BLADES = 4;

        public RawFoundation()
            : base()
        {
            ObjectCounter.Add( "RawFoundation" );
        }

        /// <summary>
        /// This runs only when the garbage collector finalizes the object, so the Remove that
        /// matches each constructor Add happens at no fixed time.
        /// </summary>
        ~RawFoundation()
        {
            ObjectCounter.Remove( "RawFoundation" );
        }

        override public ServerCamera Clone()
        {
            RawFoundation clone = new RawFoundation();
            clone.UpdateFrom( this );
            return clone;
        }

        /// <summary>
        /// This only checks the source type and logs through Logger.Fail when the source is not a
        /// RawFoundation. It copies nothing in either case.
        /// </summary>
        override public void UpdateSoisFrom( ServerCamera other )
        {
            if( !( other is RawFoundation ) )
            {
                Logger.Fail( "UpdateSoisFrom: id = {0}: source is not a RawFoundation",
                             this.id.ToStringShort() );
                return;
            }
        }

        override protected void updateFrom( ServerCamera other )
        {
            base.updateFrom( other );

            RawFoundation otherRawFoundation = other as RawFoundation;
            if( otherRawFoundation == null )
            {
                return;
            }
        }

        override protected bool isEqual( ServerCamera other )
        {
            RawFoundation otherRawFoundation = other as RawFoundation;
            bool result = base.isEqual( otherRawFoundation as ServerCamera );
            return result;
        }

        /// <summary>
        /// A null source gives null. Any other ServerCamera, of any subtype, is copied into a new
        /// RawFoundation through UpdateFrom.
        /// </summary>
        public static RawFoundation CreateFrom( ServerCamera other )
        {
            if( other != null )
            {
                RawFoundation rawFoundation = new RawFoundation();
                rawFoundation.UpdateFrom( other );
                return rawFoundation;
            }

            return null;
        }
    }
}
