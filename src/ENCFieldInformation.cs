/*
 * Two immutable holders with no behaviour of their own: ENCFieldInformation keeps an offset, a
 * length and a mask string, and ENCMapInformation keeps an index, a HEX string and a BCD_value
 * string.
 */
namespace SwingLibrary
{
    public class ENCFieldInformation
    {
        private int _offset;
        private int _length;
        private string _mask;

        public int offset { get { return _offset; } }
        public int length { get { return _length; } }
        public string mask { get { return _mask; } }


        public ENCFieldInformation(int styleOffset, int styleLength, string styleMask)
        {
            _offset = styleOffset;
            _length = styleLength;
            _mask = styleMask;
        }
    }
    public class ENCMapInformation
    {
        private int _index;
        private string _HEX;
        private string _BCD_value;

        public int index { get { return _index; } }
        public string HEX { get { return _HEX; } }
        public string BCD_value { get { return _BCD_value; } }

        /// <summary>
        /// Values are stored exactly as given with no checks, so any range or format rule is left
        /// to the code that builds these objects.
        /// </summary>
        public ENCMapInformation(int index, string HEX, string BCD_value)
        {
            _index = index;
            _HEX = HEX;
            _BCD_value = BCD_value;
        }
    }
}
