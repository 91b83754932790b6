/*
 * Fits a least-squares line y = slope·x + intercept and reports r². The time-series variant turns
 * dates into whole days since the first key and also returns the fitted values at the first and
 * last dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvdeFen
{
    public class StatUtils
    {
        public static void CalculateTimeSeriesRegression(Dictionary<DateTime, Double> ts,
                out Double slope, out Double intercept, out Double rSquared,
                out Double y0, out Double y1)
        {
            //calculate regression from a time series
            Double[] x = new Double[ts.Keys.Count];
            // The first key in enumeration order is day zero, and Dictionary returns Values in the
            // same order as Keys, so x and y stay paired. Days is truncated, so 36 hours counts as
            // 1, and an empty dictionary throws at x[0].
            DateTime[] dXVals = ts.Keys.ToArray();
            x[0] = 0;
            for (int a = 1; a < dXVals.Count(); a++)
            {
                x[a] = dXVals[a].Subtract(dXVals[0]).Days;

            }
            Double[] y = ts.Values.ToArray();
            CalculateRegression(x, y, out slope, out intercept, out rSquared);

                y0 = intercept;
                // With slope 0.5, intercept 10 and a last date 30 days after the first, y1 =
                // 30·0.5 + 10 = 25.
                y1 = dXVals[dXVals.Count() - 1].Subtract(dXVals[0]).Days * slope + intercept;
        }//end function CalculateTimeSeriesRegression

        public static void CalculateRegression(
            Double[] x,
            Double[] y,
            out Double slope,
            out Double intercept,
            out Double rSquared)
        {
            int n = x.Length;
            // 1. Find sums of x[] and y[].
            Double sumx = x.Sum();
            Double sumy = y.Sum();

            Double sumxx = 0;
            Double sumxy = 0;
            Double sumyy = 0;
            for (int i = 0; i < n; ++i)
            {
                sumxy += x[i] * y[i];
                sumxx += x[i] * x[i];
                sumyy += y[i] * y[i];
            }

            // n·Σx² - (Σx)² is zero when all x are equal or there is one point, so the slope
            // division gives NaN or infinity rather than throwing.
            Double sx2 = sumx*sumx;
            Double sy2 = sumy*sumy;

            // 4. Find the slope of the regression line.
            slope = (n * sumxy - sumx * sumy) / (n * sumxx - sx2);

            // 5. Compute the intercept.
            intercept = (sumy - slope * sumx) / n;

            // 6. Compute the correlation coefficient.
            Double correlation = (n * sumxy - sumx * sumy) /
                  Math.Sqrt((n * sumxx - sx2) *
                            (n * sumyy - sy2));




            // 7. Compute the rSq
            rSquared = correlation * correlation;
        }//end function CalculateRegression


    }//end class
}
