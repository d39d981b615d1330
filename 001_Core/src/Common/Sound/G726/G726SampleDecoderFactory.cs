/*
 * Maps each supported G.726 bitrate (16, 24, 32 or 40 kbit/s) to a new sample decoder built with
 * the matching parameter set. Any other bitrate throws NotImplementedException, and that exception
 * surfaces from the G726Decoder constructor.
 */
using System;

namespace Common.Sound.G726
{
    public class G726SampleDecoderFactory
    {
        public static G726SampleDecoder GetSampleDecoder(int bitrate)
        {
            G726DecoderParametrs parametrs;

            switch(bitrate)
            {
                case 16000:
                    parametrs = new G726_16kDecoderParametrs();
                    break;
                case 24000:
                    parametrs = new G726_24kDecoderParametrs();
                    break;
                case 32000:
                    parametrs = new G726_32kDecoderParametrs();
                    break;
                case 40000:
                    parametrs = new G726_40kDecoderParametrs();
                    break;
                default:
                    throw new NotImplementedException();
            }

            return new G726SampleDecoder(parametrs);
        }
    }
}
