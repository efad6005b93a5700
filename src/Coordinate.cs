/*
 * Value type holding three long fields, K, X and Y. It provides component-wise equality, a hash
 * taken from its formatted string, and two Decode methods that update the fields from parsed data
 * and report whether any of them changed.
 */
using System.Collections;
using System.Collections.Generic;
using DB;

public struct Coordinate
{
    /// <summary>
    /// Key names for location data; LOCATION_K, LOCATION_X and LOCATION_Y match the literals Decode
    /// reads.
    /// </summary>
    public struct Params
    {
        public const string KEY = "location";
        public const string LOCATION_K = "k";
        public const string LOCATION_X = "x";
        public const string LOCATION_Y = "y";
    }

    public long K;
    public long X;
    public long Y;
    
    public Coordinate(long k, long x, long y)
    {
        this.K = k;
        this.X = x;
        this.Y = y;
    }
    
    public static Coordinate zero = new Coordinate(0, 0, 0);

    public override string ToString()
    {
        return MapUtils.GetCoordinateString(K.ToString(), X.ToString(), Y.ToString());
    }

    public string ToShortString()
    {
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", X.ToString());
        para.Add("1", Y.ToString());
        // Only X and Y are passed, as parameters "0" and "1" of the localized format; K is left
        // out.
        return I2.Loc.ScriptLocalization.GetWithPara("kingdom_coordinates_x_y", para, true);
    }

    public override int GetHashCode()
    {
        // Hashes the ToString text, so two coordinates that format alike share a hash code.
        return this.ToString().GetHashCode();
    }

    public bool Equals(Coordinate other)
    {
        return (this.K == other.K && this.X == other.X && this.Y == other.Y);
    }

    public bool Decode(object orgData)
    {
        if (null == orgData)
        {
            return false;
        }

        Hashtable data = orgData as Hashtable;
        if (null == data)
        {
            return false;
        }

        bool ret = false;
        // |= does not short-circuit, so all three keys are read; the result is true if any
        // UpdateData call returned true.
        ret |= DatabaseTools.UpdateData(data, "k", ref this.K);
        ret |= DatabaseTools.UpdateData(data, "x", ref this.X);
        ret |= DatabaseTools.UpdateData(data, "y", ref this.Y);
        return ret;
    }

    public bool Decode(object inK, object inX, object inY)
    {
        long temp;
        bool ret = false;
        // A null or unparsable argument leaves its field unchanged. ret turns true only when a
        // parsed value differs, so decoding "5" into a K that is already 5 returns false.
        if (null != inK && long.TryParse(inK.ToString(), out temp))
        {
            if (temp != K)
            {
                K = temp;
                ret = true;
            }
        }
        if (null != inX && long.TryParse(inX.ToString(), out temp))
        {
            if (temp != X)
            {
                X = temp;
                ret = true;
            }
        }
        if (null != inY && long.TryParse(inY.ToString(), out temp))
        {
            if (temp != Y)
            {
                Y = temp;
                ret = true;
            }
        }
        return ret;
    }

    public string ShowInfo()
    {
        return string.Format("({0}, {1}, {2})", K, X, Y);
    }
}
