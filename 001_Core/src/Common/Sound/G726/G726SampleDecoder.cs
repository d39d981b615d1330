using System;

namespace Common.Sound.G726
{
    /// <summary>
    /// Декодирует один отсчет.
    /// </summary>
    public class G726SampleDecoder
    {
        /// <summary>
        /// The parameter set fixes the bitrate. The same G726State must be passed for consecutive
        /// samples of one stream because every call updates it.
        /// </summary>
        private readonly G726DecoderParametrs _parametrs;

        public G726SampleDecoder(G726DecoderParametrs parametrs)
        {
            if (parametrs == null) throw new ArgumentNullException("parametrs");
            _parametrs = parametrs;
        }

        /// <summary>
        /// Декодирует отчет.
        /// </summary>
        /// <param name="sampleNumber">Код отсчета.</param>
        /// <param name="state">Состояние для генерации восстановленного отсчета.</param>
        /// <returns>Восстановленный отсчет.</returns>
        public short Decode(int sampleNumber, G726State state)
        {
            // Only the low CodeSize bits are used. The masked code indexes every parameter table.
            sampleNumber = sampleNumber & _parametrs.ProperBitsMask;

            /* Compute the signal estimate */
            var sez = (short)predictor_zero(state);
            // Half of the zero-predictor estimate. It is added back in dqsez for the coefficient
            // update.
            var se = (short)(sez >> 1);
            
            /* pole prediction */
            var sel = (short)(sez + predictor_pole(state));
            // Full signal estimate (zeros plus poles), halved.
            var se2 = (short)(sel >> 1);


            // Quantizer scale, blended from the fast and slow scale factors.
            var y = (short) StepSize(state);

            /* Compute quantized difference signal */
            var dq = (short) Reconstruct(sampleNumber & _parametrs.SignMask, _parametrs.Dqlntab[sampleNumber], y);

            // A negative dq carries its sign as a -0x8000 offset from Reconstruct, so & 0x3FFF
            // recovers the magnitude.
            var sr = (short)(dq < 0 ? se2 - (dq & 0x3FFF)
                                    : se2 + dq); /* reconstruct */
            
            // Reconstructed sample minus the pole part of the estimate. Its sign drives the
            // pole-coefficient update.
            var dqsez = (short)(sr - se2 + se);  // он нужен в UPA.
            
            /* UPA - Update Unquantized Prediction Samples */
            Update(
                _parametrs.CodeSize, // s8 code_size,			
                y, // long y,				/* quantizer step size */
                _parametrs.Witab[sampleNumber] << _parametrs.ScaleFactorOffset, // long wi,				/* multiplier (scale factor adaptation) */
                _parametrs.Fitab[sampleNumber], // long fi,				/* adaptation speed control */
                dq, //long dq,				/* quantized diff signal */
                sr, // long sr,				/* reconstructed signal */
                dqsez, // long dqsez,			/* difference from 2-pole predictor */
                ref state); //                g726_state_t *state      /* state */
          

            // sr is on a 14-bit scale. Shifting by 2 gives 16-bit PCM, e.g. 1000 becomes 4000.
            return (short) (sr << 2);
        }


        #region Функции доработанные для работы с G726 16 кАС по сравнению с оригинальной g72x.h		
        /// <summary>
        /// Вычисление выхода предсказателя с 6 нулями.
        /// </summary>
        protected static int predictor_zero(G726State statePtr)
        {
            // Sum over all stored quantized differences (6 in G726State), with each b coefficient
            // divided by 4 first.
            int sezi = Fmult(statePtr.b[0] >> 2, statePtr.dq[0]);
				
            for (int i = 1; i < statePtr.dq.Length; i++)
                sezi += Fmult(statePtr.b[i] >> 2, statePtr.dq[i]);

            return sezi;
        }

        /// <summary>
        /// Вычисление выхода предсказателя с двумя полюсами.
        /// </summary>
        protected static int predictor_pole(G726State statePtr)
        {
            // The two-pole part uses the last two reconstructed samples.
            return (Fmult(statePtr.a[1] >> 2, statePtr.sr[1]) + Fmult(statePtr.a[0] >> 2, statePtr.sr[0]));
        }
        #endregion

        #region Обратная квантизация - ITU-T Recommendation G.711
        /// <summary>
        /// 2^0 to 2^14. With this table, Quan returns the bit length of a magnitude.
        /// </summary>
        private static readonly short[] Power2 = new short[] {1, 2, 4, 8, 0x10, 0x20, 0x40, 0x80,
														0x100, 0x200, 0x400, 0x800, 0x1000, 0x2000, 0x4000 };

        /// <summary>
        /// Multiplies coefficient an by srn, where srn is in the packed form that Update stores:
        /// exponent in bits 6..9, 6-bit mantissa in bits 0..5, and 0x400 subtracted for negatives.
        /// </summary>
        private static int Fmult(int an, int srn)
        {
            // The magnitude of a negative an is limited to 13 bits.
            var anmag = (short)((an > 0) ? an : ((-an) & 0x1FFF));
            var anexp = (short)(Quan(anmag, Power2, 15) - 6);
            var anmant = (short)((anmag == 0) ? 32 : ((anexp >= 0) ? (anmag >> anexp) : (anmag << -anexp)));
            var wanexp = (short)(anexp + ((srn >> 6) & 0xF) - 13);
            var wanmant = (short)((anmant * (srn & 0x3F) + 0x30) >> 4);
            // The product is kept to 15 bits. The sign comes from the XOR of the operand signs.
            var retval = (short)((wanexp >= 0) ? ((wanmant << wanexp) & 0x7FFF) : (wanmant >> -wanexp));

            if ((an ^ srn) >= 0)
                return retval;
            else
                return -retval;
        }

        /// <summary>
        /// Index of the first table entry greater than val, or size if none is. With Power2: 0
        /// gives 0, 5 gives 3, and 0x4000 or more gives 15.
        /// </summary>
        private static int Quan(int val, short[] table, int size)
        {
            if (table.Length < size) throw new ArgumentOutOfRangeException("size");
			
			
            int i;
            for (i = 0; i < size; i++)
                if (val < table[i])
                    break;
			
            return (i);
        }
        #endregion

        #region Нормированная разницоная дельта-модуляция(ADPCM) - ITU-T Recommendation G.726
        /* Compute S(k) for output code.
		 * Формирование интерполированного значения шага квантования y как взвешенного среднего 
		 * быстро  и медленно  изменяющихся значений шага квантования.	
		 * */
        protected static int StepSize(G726State statePtr) 
        {
            /* Test for the case ap(k-1) >= 256 */
            if (statePtr.ap >= 256)
                return (statePtr.yu);

            /* Compute difference between locked and unlocked stepsize */
            var y = (int) (statePtr.yl >> 6);

            // yl >> 6 is the slow factor on the same scale as yu.
            int dif = statePtr.yu - y;
            // ap / 4 is the weight of the fast factor, at most 63 here because ap < 256.
            int al = statePtr.ap >> 2;

            // A negative difference gets 0x3F added before the shift, so it rounds toward zero.
            // For dif = -1 and al = 10 the result is 0, not -1.
            if (dif > 0)
                y += (dif * al) >> 6;
            else if (dif < 0)
                y += (dif * al + 0x3F) >> 6;

            return (y);
        }

        /* Reconstruct the difference signal dq.
         * Восст. сигнал разности dq = difference of the reconstructed signals at the input and output of
         * the inverse quantizer.
         * Формирование восст. сиг. разности.*/
        protected static int Reconstruct(int sign, int dqln, int y) 
        {
            /* quantized diff. */
            var dql = (short)(dqln + (y >> 2));

            // A negative log value means zero magnitude. With the sign set, only the -0x8000 sign
            // offset is returned.
            if (dql < 0)
            {
                return sign != 0 ? -0x8000 : 0;
            }
            /* anti-log */

            var dex = (short) ((dql >> 7) & 15);
            // Mantissa with the implied leading 1 (128 plus 7 bits). dex is the exponent, 0 to 15.
            var dqt = (short) (128 + (dql & 127));
            short dq = (short) ((dqt << 7) >> (14 - dex));
            
            // The sign is an offset of -0x8000, not a two's-complement negation.
            return sign != 0 ? dq - 0x8000 : dq;
        }

        /// <summary>
        /// Updates the state after each sample: scale factors, predictor coefficients, the dq and
        /// sr histories, the tone detector and speed control. pk and td are read before they are
        /// overwritten.
        /// </summary>
        protected static void Update(int codeSize, 
                                    int y, 
                                    int wi, 
                                    int fi, 
                                    int dq, 
                                    int sr, 
                                    int dqsez, 
                                    ref G726State statePtr)
        {
            /*  - ITU-T Rec. G.726 (1990 rev) update routine
             *
             * input:
             *  code_size               -- Она должна быть 2 или 5 ?  Часто 4.
             *  y                       -- quantizer step size
             *  w                       -- quantizer step transition parameter
             *  fi                      -- quantizer speed control parameter
             *  dq                      -- quantized diff. signal in floating point format
             *  sr                      -- reconstructed signal in floating point format
             *  dqsez                   -- difference of pole and zero predictors
             *  state_ptr               -- G.726 state
             *
             * returns:
             *  void
             *  */

            int a;
            short tr;
            short pk0;
            short mag, exp;
	
            short emax;
            short fa1 = 0;

            // 1 when dqsez is negative. It is compared with the stored signs of the previous
            // samples.
            pk0 = (short) ((dqsez < 0) ? 1 : 0);
			
            // Removes the -0x8000 sign offset.
            mag = (short) (dq & 0x7FFF);
            
            //*** Update the quantizer step adaptation ********************************************
            exp = (short)(statePtr.yl >> 15);
            // Exponent and 5-bit mantissa of the slow factor. The initial yl 34816 gives exp 1 and
            // emax 2, so slocktemp is 68 and tetemp is 51.
            emax = (short)(statePtr.yl >> 10 & 31);
            
            short slocktemp = (short)((32 + emax) * (1 << exp));
            short yutemp = 0;
            short tetemp = 0;
            if (exp < 10)
                yutemp = slocktemp;
            else
                yutemp = 31744;

            // Threshold is 3/4 of yutemp.
            tetemp = (short)((yutemp + (yutemp >> 1)) >> 1);
            
            
            // A transition needs the tone flag from the previous sample and a magnitude above the
            // threshold.
            if (!statePtr.td)
            {
                tr = 0;
            }
            else if (mag <= tetemp)
            {
                tr = 0;
            }
            else
            {
                tr = 1;
            }



            /* Fast Scale factor */
            statePtr.yu = (short) (y + ((wi - y) >> 5));       // rec.ITIO-T   - 5   or  (9.28)
            
            /* Bounds for yu */
            if (statePtr.yu < 544) /* Lower bound = 544 */ // rec.ITIO-T
                statePtr.yu = 544;
            else if (statePtr.yu > 5120) /* Upper bound = 5120 */  // rec.ITIO-T
                statePtr.yu = 5120;

            
            /* Update the quantizer scale factor ауще - 6 *********************************************
             * Low Speed Scale factor */
            statePtr.yl += statePtr.yu + ((-statePtr.yl) >> 6);

            /* Adaptive predictor coefficients */
            if (tr == 1)
            {
                /* Reset a and b */
                for (a = 0; a < statePtr.a.Length; a++)
                    statePtr.a[a] = 0;
                    
                // On a transition, all pole and zero coefficients are cleared.
                for (a = 0; a < statePtr.b.Length; a++)
                    statePtr.b[a] = 0;
                
            }
            else
            {
                /* Update A and B */
                short pks = (short)(pk0 ^ statePtr.pk[0]);

				// update a2
                fa1 = (short)(statePtr.a[1] - (statePtr.a[1] >> 7));   // (9.29)
                // When dqsez is zero, a2 only leaks by 1/128.
                if (dqsez != 0)
                {
                    var tr1 = (short)(pks != 0 ? statePtr.a[0] : -statePtr.a[0]);

                    if (tr1 < -8191)
                        fa1 = (short)(fa1 - 256);
                    else if (tr1 > 8191)
                        fa1 = (short)(fa1 + 255);
                    else
                        fa1 = (short)(fa1 + (tr1 >> 5));

                    if ((pk0 ^ statePtr.pk[1]) != 0)
                    {
                        if (fa1 <= -12160)
                            fa1 = -12288;
                        else if (fa1 >= 12416)
                            fa1 = 12288;
                        else 
                            fa1 = (short)(fa1 - 128);
                    }
                    else if (fa1 <= -12416)
                        fa1 = -12288;
                    else if (fa1 >= 12160)
                        fa1 = 12288;
                    else 
                        fa1 = (short)(fa1 + 128);
                }

                statePtr.a[1] = fa1;

                
                // Limits a1 to ±(15360 - a2).
                short threshold = (short)(15360 - fa1);
                // update a1
                statePtr.a[0] = (short)(statePtr.a[0] - (statePtr.a[0] >> 8));
                if (dqsez != 0)
                {
                    if (pks  == 0)
                        statePtr.a[0] = (short)(statePtr.a[0] + 192);
                    else
                        statePtr.a[0] = (short)(statePtr.a[0] - 192);
                }
                if (statePtr.a[0] < -threshold)
                {
                    statePtr.a[0] = (short)(-threshold);
                }
                else if (statePtr.a[0] > threshold)
                {
                    statePtr.a[0] = threshold;
                }

                
                
                /* Update b[] */
                for (a = 0; a < 6; a++)
                {
                    // At 40 kbit/s (code size 5) b leaks by 1/512. Every other bitrate uses 1/256.
                    if (codeSize == 5)
                    {
                        statePtr.b[a] = (short)(statePtr.b[a] - (statePtr.b[a] >> 9));
                    }
                    else
                    {
                        statePtr.b[a] = (short)(statePtr.b[a] - (statePtr.b[a] >> 8));
                    }
                    
                    // b changes only for a nonzero dq. It gains 128 when the sign matches the
                    // stored difference and loses 128 otherwise.
                    if ((dq & 0x7FFF) != 0)
                    {
                        if ((dq ^ statePtr.dq[a]) >= 0)
                            statePtr.b[a] = (short)(statePtr.b[a] + 128);
                        else
                            statePtr.b[a] = (short)(statePtr.b[a] - 128);
                    }
                }
            }
            
            //**** Transason detector *********************************************************
            for (a = 5; a > 0; a--)
                statePtr.dq[a] = statePtr.dq[a - 1];
				
            // Stored in packed form as exponent << 6 plus a 6-bit mantissa, minus 0x400 for
            // negatives. Zero is stored as 0x20, and mag 5 as 232.
            if (mag == 0)
                statePtr.dq[0] = (short)((dq >= 0) ? 0x20 : 0xFC20);
            else
            {
                exp = (short)Quan(mag, Power2, 15);
                statePtr.dq[0] = (short)((dq >= 0) ?
                    (exp << 6) + ((mag << 6) >> exp) :
                    (exp << 6) + ((mag << 6) >> exp) - 0x400);		
            }
			
			/*стр.57:
			 * SR(k) = 2-14, 0, если SR(k) = 0, или знак(SR(k))[2^EXP(k) (1 + MANT(k) x 2-7)], иначе.	 */
            statePtr.sr[1] = statePtr.sr[0];
            // Same packed form as dq. -32768 has no positive magnitude in a short, so it is stored
            // directly.
            if (sr == 0)
                statePtr.sr[0] = 0x20;
            else if (sr > 0)
            {
                exp = (short)Quan(sr, Power2, 15);
                statePtr.sr[0] = (short)((exp << 6) + ((sr << 6) >> exp));
            }
            else if (sr > -32768)
            {
                mag = (short)(-sr);
                exp = (short)Quan(mag, Power2, 15);
                statePtr.sr[0] = (short)((exp << 6) + ((mag << 6) >> exp) - 0x400);
            }
            else
                statePtr.sr[0] = unchecked((short)0xFC20);
            
            
            // Shifts the sign history so that pk[1] holds the previous sample.
            statePtr.pk[1] = statePtr.pk[0];    // p' = plg, pку = p(k)
            statePtr.pk[0] = pk0;
            
            // Создадим условие для tondr
            if (tr == 1)
            {
                statePtr.td = false;
            }
            else if (fa1 < -11776)
            {
                // A strongly negative a2 without a transition flags a tone for the next sample.
                statePtr.td = true;
            }
            else
            {
                statePtr.td = false;
            }
            
            /* Update the step function adapt  */
            statePtr.dms += (short)((fi - statePtr.dms) >> 5); // (9.30)99
            // dml is kept at 4 times the scale of dms, so the comparison below uses dms << 2.
            statePtr.dml += (short)(((fi << 2) - statePtr.dml) >> 7); // (9.31)
			
            /* Computation of the unlocked output */
            if (tr == 1)
            {
                // ap at 256 makes the next StepSize use yu alone.
                statePtr.ap = 256;
            }
            else if (y < 1536 || statePtr.td || Math.Abs((statePtr.dms << 2) - statePtr.dml) >= (statePtr.dml >> 3))
            {
                // ap moves 1/16 of the way toward 512.
                statePtr.ap = (short) (statePtr.ap + ((512 - statePtr.ap) >> 4));
            }
            else
            {
                // ap decays by 1/16 toward 0.
                statePtr.ap = (short) (statePtr.ap + ((-statePtr.ap) >> 4));
            }
        }
        #endregion
    }
}
