/*
 * Holds one diff step: whether an item was kept, removed or added, the item itself, and its
 * zero-based positions in the old and new sequences. It renders that step as a prefixed diff line.
 */
namespace Jalnetia.Merging
{
    using System.Text;


    /// <summary> Form of change with respect to a general sequence of items </summary>
    public class SequenceChange<T>
    {
        public SequenceChange(SequenceChangeType type, T data, int oldOffset, int newOffset)
        {
            ChangeType = type;
            ChangeData = data;
            OldOffset = oldOffset;
            NewOffset = newOffset;
        }

        public SequenceChangeType ChangeType { get; set; }

        public T ChangeData { get; set; }

        public int OldOffset { get; set; }

        public int NewOffset { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // print out + (plus) or - (minus) or ' ' (unchanged)
            switch (ChangeType)
            {
                case SequenceChangeType.Minus:
                    sb.Append("- ");
                    break;
                case SequenceChangeType.Same:
                    sb.Append("  ");
                    break;
                case SequenceChangeType.Plus:
                    sb.Append("+ ");
                    break;
            }
            // A change type outside the three cases gets no prefix, and the item's own ToString
            // supplies the rest of the line.
            sb.Append(ChangeData.ToString());
            return sb.ToString();
        }
    }
}
