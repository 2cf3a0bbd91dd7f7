/*
 * Message carrying the chosen tab, as a value of any enum, together with its display name.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;

namespace Universal.Events
{
    public class SelectedGenericTabMessage<TEnum>(TEnum tab, string tabName) where TEnum : Enum
    {
        public TEnum SelectedTab { get; private set; } = tab;
        public string SelectedTabName { get; private set; } = tabName;
    }
}
