/*
 * Holds the result of comparing a row with its original values: one overall Changed flag plus one
 * entry per column.
 */
using System.Collections.Generic;

namespace PELNOVAN.Data.Dbo
{
    public class RowChangedInfo
    {
        public RowChangedInfo(bool changed, IReadOnlyList<ValueChangedInfo> valueChangedInfos)
        {
            Changed = changed;
            ValueChangedInfos = valueChangedInfos;
        }

        public bool Changed { get; }

        public IReadOnlyList<ValueChangedInfo> ValueChangedInfos { get; }
    }
}
