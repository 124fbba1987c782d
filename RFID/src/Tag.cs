using System;
using System.Text;

namespace RFID
{
    /// <summary>
    /// Object used to hold data about a tag
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// Byte array to hold tag data
        /// </summary>
        private byte[] _tagData;

        /// <summary>
        /// Local constructor sets array
        /// </summary>
        /// <param name="tagData"></param>
        internal Tag(byte[] tagData)
        {
            _tagData = tagData;
        }

        /// <summary>
        /// Country code of tag read
        /// </summary>
        public string CountryCode
        {
            get
            {
                return this.GetCountryCode();
            }
        }

        /// <summary>
        /// ID of tag read
        /// </summary>
        public string TagID
        {
            get
            {
                return this.GetTagID();
            }
        }

        /// <summary>
        /// Serves Country Code from data in byte[] _tagData
        /// </summary>
        /// <returns></returns>
        private string GetCountryCode()
        {
            // Only a 29-byte tag message is decoded; any other length returns null rather than
            // throwing.
            if (_tagData != null && _tagData.Length == 29)
            {
                // Country code is bytes 5 to 8, four bytes, decoded with the device's default
                // encoding.
                byte[] code = new byte[4];
                for (int i = 5; i <= 8; i++)
                {
                    code[i - 5] = _tagData[i];
                }
                return Encoding.Default.GetString(code, 0, code.Length);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Serves Tag ID from data in byte[] _tagData
        /// </summary>
        /// <returns>string</returns>
        private string GetTagID()
        {
            if (_tagData != null && _tagData.Length == 29)
            {
                // Tag number is bytes 9 to 20, twelve bytes, directly after the country code.
                byte[] tagid = new byte[12];
                for (int i = 9; i <= 20; i++)
                {
                    tagid[i - 9] = _tagData[i];
                }
                return Encoding.Default.GetString(tagid, 0, tagid.Length);
            }
            else
            {
                return null;
            }
        }
    }
}
