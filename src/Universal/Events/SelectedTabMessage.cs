using System;

namespace Universal.Events
{
    /// <summary>
    /// Generic over the tab enum, so each header sends its own enum type, with DisplayExternalRow
    /// travelling alongside the chosen tab.
    /// </summary>
    public class SelectedTabMessage<TEnum>(TEnum tab, bool displayExternalRow) where TEnum : Enum
    {
        public TEnum SelectedTab { get; private set; } = tab;
        public bool DisplayExternalRow { get; private set; } = displayExternalRow;
    }
}
