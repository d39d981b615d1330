/*
 * Parses the HEVC profile_tier_level structure from a BitStreamReader into a general part plus
 * per-sub-layer parts. The parser first reads the general profile fields and level. It then reads
 * two presence flags per extra sub-layer, pads those flags to 16 bits, and reads the profile and
 * level of each extra sub-layer only where its flag is set. Reads advance the shared reader, so
 * the caller continues right after this structure.
 */
namespace Core.Helpers.Video.Hevc.NalUnitParsing
{
    internal class CommonPtl
    {
        public int ProfileSpace { get; set; }
        public bool TierFlag { get; set; }
        public int ProfileIdc { get; set; }
        /// <summary>
        /// Always 32 entries, one per compatibility flag bit read in ParseCommonPart.
        /// </summary>
        public bool[] ProfileCompatibilityFlags { get; set; }= new bool[32];
        public bool ProgressiveSourceFlag { get; set; }
        public bool InterlacedSourceFlag { get; set; }
        public bool NonPackedConstraintFlag { get; set; }
        public bool FrameOnlyContraintFlag { get; set; }

        public int LevelIdc { get;set; }
    }

    internal class ProfileTierLevel
    {
        /// <summary>
        /// Arrays have maxSubLayers - 1 entries, so maxSubLayers must be at least 1; a value of 1
        /// gives empty arrays.
        /// </summary>
        public ProfileTierLevel(int maxSubLayers)
        {
            GeneralPtl = new CommonPtl();
            SubLayerProfilePresentFlag = new bool[maxSubLayers - 1];
            SubLayerLevelPresentFlag = new bool[maxSubLayers - 1];
            SubLayerPtls = new CommonPtl[maxSubLayers - 1];
            for (int i = 0; i < SubLayerPtls.Length; i++)
                SubLayerPtls[i] = new CommonPtl();
        }
        
        public CommonPtl GeneralPtl { get; set; }
        public bool[] SubLayerProfilePresentFlag { get; set; }
        public bool[] SubLayerLevelPresentFlag { get; set; }
        public CommonPtl[] SubLayerPtls { get; set; }
    }

    internal class ProfileTierLevelParser
    {
        private readonly BitStreamReader _bitStreamReader;

        public ProfileTierLevelParser(BitStreamReader bitStreamReader)
        {
            _bitStreamReader = bitStreamReader;
        }

        public ProfileTierLevel Parse(int maxSubLayers)
        {
            ProfileTierLevel profileTierLevel = new ProfileTierLevel(maxSubLayers);
            ParseCommonPart(profileTierLevel.GeneralPtl);
            // The general level is always present: eight bits right after the general profile
            // fields.
            profileTierLevel.GeneralPtl.LevelIdc = _bitStreamReader.ReadUn(8);
            for (int i = 0; i < maxSubLayers - 1; i++)
            {
                profileTierLevel.SubLayerProfilePresentFlag[i] = _bitStreamReader.ReadU1() != 0;
                profileTierLevel.SubLayerLevelPresentFlag[i] = _bitStreamReader.ReadU1() != 0;
            }

            // Pads the flag pairs to eight pairs; for maxSubLayers 3, two flag pairs plus six
            // skipped two-bit fields give 16 bits.
            if (maxSubLayers > 1)
            {
                for (int i = maxSubLayers - 1; i < 8; i++)
                    _bitStreamReader.ReadUn(2);
            }

            for (int i = 0; i < maxSubLayers - 1; ++i)
            {
                // A sub-layer's profile and level are read only when its flag is set; otherwise
                // that CommonPtl keeps its defaults.
                if (profileTierLevel.SubLayerProfilePresentFlag[i])
                    ParseCommonPart(profileTierLevel.SubLayerPtls[i]);

                if (profileTierLevel.SubLayerLevelPresentFlag[i])
                    profileTierLevel.SubLayerPtls[i].LevelIdc = _bitStreamReader.ReadU8();
            }

            return profileTierLevel;
        }

        /// <summary>
        /// Consumes 88 bits in all: 2, 1 and 5 bits, then 32 flags, then 4 flags, then 44 bits that
        /// are skipped.
        /// </summary>
        private void ParseCommonPart(CommonPtl commonPtl)
        {
            commonPtl.ProfileSpace = _bitStreamReader.ReadUn(2);
            commonPtl.TierFlag = _bitStreamReader.ReadU1() != 0;
            commonPtl.ProfileIdc = _bitStreamReader.ReadUn(5);
            for (int i = 0; i < 32; i++)
            {
                commonPtl.ProfileCompatibilityFlags[i] = _bitStreamReader.ReadU1() != 0;
            }
            commonPtl.ProgressiveSourceFlag = _bitStreamReader.ReadU1() != 0;
            commonPtl.InterlacedSourceFlag = _bitStreamReader.ReadU1() != 0;
            commonPtl.NonPackedConstraintFlag = _bitStreamReader.ReadU1() != 0;
            commonPtl.FrameOnlyContraintFlag = _bitStreamReader.ReadU1() != 0;
            _bitStreamReader.ReadUn(44);
        }
    }
}
