using System;

namespace alroVel.Device.PedalData
{
    /// <summary>
    /// Real transform of a short series in place. The spectrum is packed as [Re0, Re(n/2), Re1,
    /// Im1, Re2, Im2, ...]. The inverse (forward = false) turns such Fourier coefficients into n
    /// samples over one revolution: x[j] = Re0 + Re(n/2)(-1)^j + 2 sum(Re k cos - Im k sin).
    /// The forward transform is its inverse, scaled by 1/n. A and B are the scaling and sign
    /// choice; only (-1, -1) is used.
    /// </summary>
    internal class LomontFFT
    {
        public LomontFFT(int a, int b)
        {
        }

        public void RealFFT(double[] data, bool forward)
        {
            int n = data.Length;
            var result = new double[n];
            if (forward)
            {
                for (int k = 0; k <= n / 2; k++)
                {
                    double re = 0, im = 0;
                    for (int j = 0; j < n; j++)
                    {
                        double angle = 2 * Math.PI * j * k / n;
                        re += data[j] * Math.Cos(angle);
                        im -= data[j] * Math.Sin(angle);
                    }
                    re /= n;
                    im /= n;
                    if (k == 0) result[0] = re;
                    else if (k == n / 2) result[1] = re;
                    else { result[2 * k] = re; result[2 * k + 1] = im; }
                }
            }
            else
            {
                for (int j = 0; j < n; j++)
                {
                    double x = data[0] + data[1] * (j % 2 == 0 ? 1 : -1);
                    for (int k = 1; k < n / 2; k++)
                    {
                        double angle = 2 * Math.PI * j * k / n;
                        x += 2 * (data[2 * k] * Math.Cos(angle) - data[2 * k + 1] * Math.Sin(angle));
                    }
                    result[j] = x;
                }
            }
            Array.Copy(result, data, n);
        }
    }
}
