namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The fields that carry an intraday action's value, size and condition code, by mnemonic
    /// (null where the action has none).
    /// </summary>
    public class FieldMapping
    {
        public FieldMapping(string valueMnemonic, string sizeMnemonic, string conditionCodeMnemonic)
        {
            ValueMnemonic = valueMnemonic;
            SizeMnemonic = sizeMnemonic;
            ConditionCodeMnemonic = conditionCodeMnemonic;
        }

        public string ValueMnemonic { get; private set; }

        public string SizeMnemonic { get; private set; }

        public string ConditionCodeMnemonic { get; private set; }
    }
}
