using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallTools.CSI
{
    /// <summary>
    /// Tells whether the current system is blocked, supported or minimum-only: any condition of that list holds.
    /// </summary>
    public class SystemChecksManager : ISystemChecksManager
    {
        private readonly ILogger m_logger;

        public SystemChecksManager(ILogger logger)
        {
            m_logger = logger;
        }

        public List<SystemConditionItem> BlockCondtions { get; set; }
        public List<SystemConditionItem> SupportedConditions { get; set; }
        public List<SystemConditionItem> MinimumOnlyCondtions { get; set; }

        public bool IsCurrentSystemBlocked()
        {
            return AnyHolds(BlockCondtions);
        }

        public bool IsCurrentSystemSupported()
        {
            return AnyHolds(SupportedConditions);
        }

        public bool IsCurrentSystemMinimumOnly()
        {
            return AnyHolds(MinimumOnlyCondtions);
        }

        private bool AnyHolds(List<SystemConditionItem> conditions)
        {
            return conditions != null && conditions.Any(Holds);
        }

        /// <summary>
        /// The OS platform is the condition's (or it names none) and the OS version is within its bounds.
        /// </summary>
        private bool Holds(SystemConditionItem condition)
        {
            OperatingSystem os = Environment.OSVersion;
            bool holds = (string.IsNullOrEmpty(condition.Platform) || os.Platform.ToString() == condition.Platform)
                         && (string.IsNullOrEmpty(condition.MinOSVersion) || Compare(os.Version, condition.MinOSVersion) >= 0)
                         && (string.IsNullOrEmpty(condition.MaxOSVersion) || Compare(os.Version, condition.MaxOSVersion) <= 0);
            m_logger.LogInfo("Condition " + condition.Name + " on " + os.Platform + " " + os.Version + ": " + holds, LogCat.InstallManager);
            return holds;
        }

        /// <summary>
        /// Compare only the parts the bound names, so that 4.90.3000 is within a bound of 4.90.
        /// </summary>
        private static int Compare(Version version, string bound)
        {
            Version limit = new Version(bound);
            int parts = limit.Revision >= 0 ? 4 : limit.Build >= 0 ? 3 : 2;
            var cut = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            return new Version(cut.ToString(parts)).CompareTo(limit);
        }
    }
}
