/*
 * Temporarily overrides an opening's sill and header types around an update and restores them
 * afterwards. The constructor records the current types and whether the sill and header frames
 * exist. PreUpdate sets the sill type to S0Y0X when a sill frame exists and the header type to
 * L0Y0X0Y1Z when a header frame exists. PostUpdate writes the recorded values back under the same
 * conditions, so it must follow PreUpdate. The properties change which values PostUpdate restores.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class SlopedSillHeaderManager
    {
        private readonly bool _sillFrameExists;
        private readonly FrameOpening _frameOpening;
        private OpeningHeaderType _openingHeaderType;
        private OpeningSillType _openingSillType;
        private readonly bool _headerFrameExists;

        /// <summary>
        /// The existence flags are fixed here and gate both PreUpdate and PostUpdate.
        /// </summary>
        public SlopedSillHeaderManager(bool sillFrameExists, bool headerFrameExists, FrameOpening fOpening)
        {
            _sillFrameExists = sillFrameExists;
            _headerFrameExists = headerFrameExists;
            _frameOpening = fOpening;
            _openingHeaderType = _frameOpening.OpeningHeader.HeaderType;
            _openingSillType = _frameOpening.OpeningSill.SillType;
        }

        /// <summary>
        /// Setting this changes the header type that PostUpdate writes back; the opening itself is
        /// not touched until then.
        /// </summary>
        public OpeningHeaderType HeaderType
        {
            get => _openingHeaderType;
            set => _openingHeaderType = value;
        }

        public OpeningSillType SillType
        {
            get => _openingSillType;
            set => _openingSillType = value;
        }

        /// <summary>
        /// Call before the frame update, then pair with PostUpdate; otherwise the overridden types
        /// remain on the opening.
        /// </summary>
        public void PreUpdate()
        {
            if (IsSillChagesAllowed())
            {
                _frameOpening.OpeningSill.SillType = OpeningSillType.S0Y0X;

            }
            if (IsHeaderChagesAllowed())
            {
                _frameOpening.OpeningHeader.HeaderType = OpeningHeaderType.L0Y0X0Y1Z;
            }
        }

        public void PostUpdate()
        {
            if (IsSillChagesAllowed())
            {
                _frameOpening.OpeningSill.SillType = _openingSillType;
            }

            if (IsHeaderChagesAllowed())
            {
                _frameOpening.OpeningHeader.HeaderType = _openingHeaderType;
            }
        }

        public bool IsSillChagesAllowed()
        {
            return _sillFrameExists;
        }

        public bool IsHeaderChagesAllowed()
        {
            return _headerFrameExists;
        }
    }
}
