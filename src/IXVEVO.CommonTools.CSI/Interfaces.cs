using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.CommonTools.CSI
{
    public interface IUserInterface
    {
        int Start();
        string Name { get; }
    }

    public interface IUserErrors
    {
        bool IsUserErrorPresent { get; }
        void SetError(UserError userError);
        void SetError(UserError userError, string detail);
        string GetErrorTitle();
        List<string> GetErrorStrings();
        void ClearErrors();
    }

    public interface IStringLookup
    {
        /// <summary> The string for key in the current locale, else in en-us, else null. </summary>
        string GetString(string key);
        string NewLocale { set; }
    }

    public interface IInstallOptions
    {
        /// <summary> The option's value, "" for a bare switch, null when absent. </summary>
        string GetOption(string name);
        bool CheckOption(string name);
    }
}
