/*
 * Stores one named fact as a string, a double parsed from that string, a status code ("p" marks an
 * editable parameter), a comment and an optional numeric range; every constructor passes the value
 * through SetValue so both forms agree.
 */
namespace TheseusAD
{
    /** Super fact class! Holds name, value, status (perceived, proposition, goal, etc)
     * and an optional comment.
     */
    public class Fact
    {
        #region Fields

        public string Name;
        public string Value;
        public double dValue;
        /// <summary>
        /// dMin and dMax are set only by the six-argument constructor and stay 0 otherwise; the
        /// parameters form uses them as bounds.
        /// </summary>
        public double dMin;
        public double dMax;
        public string Status;
        public string Comment;

        #endregion Fields

        #region Constructors

        public Fact(string name, string value, string status)
        {
            Name = name;
            SetValue(value);
            Status = status;
            Comment = "";
        }

        public Fact(string name, string value, string status, string comment)
        {
            Name = name;
            SetValue(value);
            Status = status;
            Comment = comment;
        }

        public Fact(string name, string value, string status, string comment, double min, double max)
        {
            Name = name;
            SetValue(value);
            Status = status;
            Comment = comment;
            dMin = min;
            dMax = max;
        }

        #endregion Constructors

        #region Public Methods

        public void SetValue(string value)
        {
            // Capitalised booleans are lowercased so string comparisons with "true" and "false"
            // match; a non-numeric value leaves dValue at 0, since TryParse writes 0 on failure.
            if (value == "True") value = "true";
            if (value == "False") value = "false";
            Value = value;
            double.TryParse(value, out dValue);

            // Rem: doesn't yet convert times etc.

            if (RuleSystem.Verbose) TheseusAD.LogLine("</lightblue>       " + Name + " := " + value);
        }

        #endregion Public Methods
    }
}
