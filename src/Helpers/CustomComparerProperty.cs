/*
 * Equality comparer that treats two CableLoopForStatements as the same item whenever their
 * MarkCable values are equal.
 */
using System.Collections.Generic;
using syvavel.Entity;

namespace syvavel.Helpers
{
    class CustomComparerProperty : IEqualityComparer<CableLoopForStatements>
    {
        /// <summary>
        /// Сравнение объектов по марке кабеля
        /// </summary>
        public bool Equals(CableLoopForStatements x, CableLoopForStatements y)
        {
            // Both arguments and their MarkCable must be non-null, or this throws.
            return x.MarkCable.Equals(y.MarkCable);
        }

        public int GetHashCode(CableLoopForStatements obj)
        {
            return obj.MarkCable.GetHashCode();
        }
    }
}
