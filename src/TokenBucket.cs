/*
 * Rate limiter that starts full at cap and refills by elapsed seconds times rate, never above cap.
 * Take spends n tokens only when enough remain; otherwise it returns false and spends nothing.
 */
using System;

namespace SelvaNex
{
    /// <summary>Balde de fichas: até cap de rajada, repõe rate por segundo.</summary>
    public class TokenBucket
    {
        readonly double cap, rate;
        double tokens, last = double.NaN;

        public TokenBucket(double cap, double rate) { this.cap = cap; this.rate = rate; tokens = cap; }

        public bool Take(double now, double n)
        {
            if (!double.IsNaN(last) && now > last) tokens = Math.Min(cap, tokens + (now - last) * rate);
            last = now;
            if (tokens < n) return false;
            tokens -= n;
            return true;
        }
    }
}
