using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The errors to show the user: a message per error, from the string for its name, and optional details.
    /// </summary>
    public class UserErrors : IUserErrors
    {
        private readonly IStringLookup m_stringLookup;
        private readonly List<string> m_messages = new List<string>();
        private readonly List<string> m_details = new List<string>();

        public UserErrors(IStringLookup stringLookup)
        {
            m_stringLookup = stringLookup;
        }

        public bool IsUserErrorPresent
        {
            get { return m_messages.Count > 0; }
        }

        public void SetError(UserError userError)
        {
            m_messages.Add(m_stringLookup.GetString(userError.ToString()));
        }

        /// <summary>
        /// Set an error with a detail: the string for it when it is a key, else the detail as given.
        /// </summary>
        public void SetError(UserError userError, string detail)
        {
            SetError(userError);
            m_details.Add(m_stringLookup.GetString(detail) ?? detail);
        }

        public string GetErrorTitle()
        {
            return m_stringLookup.GetString("strErrorTitle");
        }

        /// <summary>
        /// The messages, then the details, in the order they were set.
        /// </summary>
        public List<string> GetErrorStrings()
        {
            var strings = new List<string>(m_messages);
            strings.AddRange(m_details);
            return strings;
        }

        public void ClearErrors()
        {
            m_messages.Clear();
            m_details.Clear();
        }
    }
}
