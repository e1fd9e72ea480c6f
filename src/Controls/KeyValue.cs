namespace Evrimex.CPDT.UICore.Controls
{
    /// <summary>One item of a RollingSelector: the key it writes back and the text it shows.</summary>
    public class KeyValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
