/*
 * Turns numbers and durations into display strings: magnitudes abbreviated with a B, M or k
 * suffix, digit-grouped numbers and vectors, zero-padded counters, and clock or spelled-out times.
 * Formatting follows the current culture's separators. The lazily created stringBuilder is shared,
 * and asTime clears and reuses it on every call, so any text a caller left in it is lost.
 */
using UnityEngine;
using System.Text;

public static class Formatter {

    private static StringBuilder _sb = null;
    public static StringBuilder stringBuilder 
    {
        get
        {
            if (_sb == null) { _sb = new StringBuilder(); }
            return _sb;
        }
    }

    /// <summary>
    /// Scans the divisors from largest to smallest and uses the first one val reaches. Below 10
    /// units it keeps one truncated decimal when that decimal is nonzero: 1,560,000 gives result
    /// 1.56 and resultf 1.5, which is above minf 1, so "1.5 M". For 2,040,000, resultf truncates to
    /// 2.0, equal to minf, so "2 M". At 10 units and above the count is rounded, so 25,600 gives
    /// "26 k". Values under 1000, negatives included, fall through to the plain integer.
    /// </summary>
    public static string brief( int val, string zero = "0" )
    {
        if (val == 0) { return zero; }

        int[] arrInt = { 1000000000, 1000000, 1000 };
        // The quotes mark the letters as literal text inside the custom format strings below, and
        // the leading space separates each letter from the number.
        string[] arrString = { " 'B'", " 'M'", " 'k'" };

        for (int i = 0; i < arrInt.Length; i++)
        {
            int iter = arrInt[i];

            if (val >= iter)
            {
                float numf = val;
                float basef = iter;
                float result = numf / basef;

                if (result < 10)
                {
                    float resultf = Mathf.Floor(numf * 10 / basef) / 10;
                    float minf = Mathf.Floor(result);

                    if (resultf > minf) { return resultf.ToString("0.0" + arrString[i]); }
                    else { return result.ToString("#" + arrString[i]); }
                }
                else { return result.ToString("#" + arrString[i]); }
            }
        }

        return val.ToString();
    }

    /// <summary>
    /// Uses the same scheme as the int version, but appends the suffix without a space, so
    /// 1,560,000f gives "1.5M". Values under 1000 are rounded to a whole number by the "#" format.
    /// </summary>
    public static string brief(float valf, string zero = "0")
    {
        if (valf == 0f) { return zero; }

        float[] arrInt = { 1000000000, 1000000, 1000 };
        string[] arrString = { "B", "M", "k" };

        for (int i = 0; i < arrInt.Length; i++)
        {
            float iter = arrInt[i];

            if (valf >= iter)
            {
                float result = valf / iter;

                if (result < 10)
                {
                    float resultf = Mathf.Floor(valf * 10 / iter)/10;
                    float minf = Mathf.Floor(result);

                    if (resultf > minf) { return resultf.ToString("F1") + arrString[i]; }
                    else { return result.ToString("#") + arrString[i]; }
                }
                else { return result.ToString("#") + arrString[i]; }
            }
        }

        return valf.ToString("#");
    }

    /// <summary>
    /// Grouping separators count toward the width, so 1234 padded to 6 becomes "01,234" where the
    /// separator is a comma.
    /// </summary>
    public static string padLeft(int val, int zeros)
    {
        return string.Format("{0:n0}", val).PadLeft(zeros, '0');
    }

    public static string commaSep( int val ) { return string.Format("{0:n0}", val); }

    /// <summary>
    /// Cases 0 and 1 give the same output the default branch would build. For example, 1234.567
    /// with places 2 gives "1,234.57".
    /// </summary>
    public static string commaSep( float val, int places )
    {
        switch(places)
        {
            case 0:
                return string.Format("{0:n0}", val);
            case 1:
                return string.Format("{0:n1}", val);
            default:
                return string.Format("{0:n" + places + "}", val);
        }
    }

    public static string commaSep(Vector2 vec, int places)
    {
        switch (places)
        {
            case 0:
                return string.Format("[{0:n0},{1:n0}]", vec.x, vec.y);
            case 1:
                return string.Format("[{0:n1},{1:n1}]", vec.x, vec.y);
            default:
                return string.Format("[{0:n" + places + "},{1:n" + places + "}]", vec.x, vec.y);
        }
    }

    public static string commaSep(Vector3 vec, int places)
    {
        switch (places)
        {
            case 0:
                return string.Format("[{0:n0},{1:n0},{2:n0}]", vec.x, vec.y, vec.z);
            case 1:
                return string.Format("[{0:n1},{1:n1},{2:n1}]", vec.x, vec.y, vec.z);
            default:
                return string.Format("[{0:n" + places + "},{1:n" + places + "},{2:n" + places + "}]", vec.x, vec.y, vec.z);
        }
    }

    /// <summary>
    /// Rounds first, to secondsPlaces decimals clamped to the 0..15 range that Math.Round accepts.
    /// So 59.6 with no decimals becomes 60 and carries into one whole minute rather than showing 60
    /// seconds. The total is then split by successive floor and subtract into days, hours, minutes
    /// and leftover seconds.
    /// </summary>
    public static string asTime( float time, bool forceMins = false, bool verbose = false, int secondsPlaces = 0 )
    {
        float t = (float)System.Math.Round(time, Mathf.Clamp(secondsPlaces, 0, 15), System.MidpointRounding.AwayFromZero);
        int days = Mathf.FloorToInt(t / (24 * 60 * 60));
        t -= days * (24 * 60 * 60);
        int hours = Mathf.FloorToInt(t / (60 * 60));
        t -= hours * (60 * 60);
        int minutes = Mathf.FloorToInt(t / 60);
        t -= minutes * 60;
        float seconds = t;

        string format;

        if (secondsPlaces > 0) { format = "{0:n" + secondsPlaces + "}"; }
        else { format = "{0:n0}"; }

        StringBuilder sb = stringBuilder;
        sb.Remove(0, sb.Length);

        bool hasData = false;

        // Verbose mode lists only nonzero units, comma-separated and pluralised above one, so 3725
        // gives "1 hour, 2 minutes, 5 seconds".
        if (verbose)
        {
            if (days > 0)
            {
                hasData = true;
                sb.AppendFormat("{0} day", days);
                if (days > 1) { sb.Append("s"); }
            }

            if (hours > 0)
            {
                if (hasData) { sb.Append(", "); }
                hasData = true;
                sb.AppendFormat("{0} hour", hours);
                if (hours > 1) { sb.Append("s"); }
            }

            if (minutes > 0)
            {
                if (hasData) { sb.Append(", "); }
                hasData = true;
                sb.AppendFormat("{0} minute", minutes);
                if (minutes > 1) { sb.Append("s"); }
            }

            if (seconds > 0)
            {
                if (hasData) { sb.Append(", "); }
                sb.AppendFormat(format, seconds);
                sb.Append(" second");
                if (seconds > 1) { sb.Append("s"); }
            }
        }
        else
        {
            // Clock mode starts at the largest nonzero unit and zero-pads every later field to two
            // digits, so 3725 gives "1:02:05" and 65 gives "1:05".
            if (days > 0)
            {
                sb.AppendFormat("{0}:", days);
                if (hours < 10) { sb.Append("0"); }
                sb.AppendFormat("{0}:", hours);
                if (minutes < 10) { sb.Append("0"); }
                sb.AppendFormat("{0}:", minutes);
                if (seconds < 10) { sb.Append("0"); }

                sb.AppendFormat(format, seconds);
            }
            else if (hours > 0)
            {
                sb.AppendFormat("{0}:", hours);
                if (minutes < 10) { sb.Append("0"); }
                sb.AppendFormat("{0}:", minutes);
                if (seconds < 10) { sb.Append("0"); }

                sb.AppendFormat(format, seconds);
            }
            else if (minutes > 0)
            {
                sb.AppendFormat("{0}:", minutes);
                if (seconds < 10) { sb.Append("0"); }

                sb.AppendFormat(format, seconds);
            }
            else
            {
                // Under a minute the result is just the padded seconds, "05" for 5, unless
                // forceMins adds a "0:" prefix. With secondsPlaces 1, 5.25 gives "05.3" under
                // midpoint away-from-zero rounding.
                if (forceMins) { sb.Append("0:"); }
                if (seconds < 10) { sb.Append("0"); }

                sb.AppendFormat(format, seconds);
            }
        }

        return sb.ToString();
    }
}
