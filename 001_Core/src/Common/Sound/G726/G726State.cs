namespace Common.Sound.G726
{
    /// <summary>
    /// One instance per audio stream. Every Decode call changes it.
    /// </summary>
    public class G726State
    {
        /* variables for adaptive predictor */
        public long yl;  // Фиксированный масштабный фактор                               [11.8]
        public short yu;      // quantizer_step_size - Slow scale factor (y) = log(step) + 6.     [11.2]
        public short dms;     // Short term energy estimate                                       [11.8]
        public short dml;     // Long term energy estimate                                        [11.8]
        public short ap;      // Speed control parameter.                                         [001]

        /// <summary>
        /// Update assumes a has 2 entries and b and dq have 6. The b loop there is fixed at 6.
        /// </summary>
        public short[] a;     // coef of pole filter  2 elements
        public short[] b;     // coef of zero filter  6 elements      [11.2]
        public short[] pk;    // signs of previous 2 samples                              [2.0()]
        public short[] dq;    // 6 previous quantized differences                         [11.2]
        public short[] sr;    // 2 previous reconstructed samples                         [11.2]

        public bool td;      // delayed tone detector

        public G726State()
        {
            /* variables for adaptive predictor */
            yl = 34816L;
            // yu starts at its lower bound 544. yl = 34816 = 544 << 6, so StepSize starts with
            // equal fast and slow factors.
            yu = 544;        // то же что и указано 544

            dms = 0;

            dml = 0;

            ap = 0;

            //***** прогнозирующие полюса предиктора, комп. статистику
            a = new short[2];
            pk = new short[2];
            sr = new short[2];
			
            for (int i = 0; i < 2; i++)
            {
                a[i] = 0;
                pk[i] = 0;
                // 32 (0x20) is the packed form of zero, so the history starts as silence.
                sr[i] = 32;
            }

            b = new short[6];
            dq = new short[6];
			
            for (int i = 0; i < 6; i++)
            {
                b[i] = 0;
                // 32 (0x20) is the packed form of zero, so the history starts as silence.
                dq[i] = 32;
            }

            td = false;
        }
    }
}
