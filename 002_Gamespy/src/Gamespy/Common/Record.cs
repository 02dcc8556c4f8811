/*
 * Holds a caller-supplied list of fields; the constructor stores that list reference and the
 * property returns it unchanged.
 */
using System.Collections.Generic;

namespace Gamespy.Common
{
    public class Record
    {
        private List<Field> _fields = new List<Field>();

        public Record(List<Field> fields)
        {
            _fields = fields;
        }

        public List<Gamespy.Common.Field> Fields
        {
            get { return _fields; }
        }
    }
}
