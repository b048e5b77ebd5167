using System;
using System.Collections.Generic;
using System.Linq;
using Squirrels;
using SquirrelsWPFObjects;
namespace Reflector
{
    /// <summary>
    /// The licence check and the trial. Only the receiver engine (ReflectorNativeInstance) decides
    /// whether a key is valid.
    /// </summary>
    public class ReflectorLicense
    {
        private const int TRIALDAYS = 7;

        public static RFServerWrapper.RFServerWrapper ReflectorNativeInstance { get; set; }

        /// <summary>
        /// The trial starts the first time it is asked about and ends TRIALDAYS later.
        /// </summary>
        public static bool IsTrialExpired
        {
            get
            {
                DateTime? trialStart = SquirrelsProgramData.GetTrialStart();
                if (trialStart == null)
                {
                    trialStart = DateTime.Now;
                    SquirrelsProgramData.StoreTrialStart(trialStart);
                }
                return DateTime.Now >= trialStart.Value.AddDays(TRIALDAYS);
            }
        }

        /// <summary>
        /// Moves the stored trial start back by the whole trial, so the trial is over.
        /// </summary>
        public static void ExpireTrial()
        {
            SquirrelsProgramData.StoreTrialStart(DateTime.Now.AddDays(-TRIALDAYS));
        }

        public static bool CheckLicenseIsValid(string key)
        {
            return !string.IsNullOrEmpty(key) && ReflectorLicense.ReflectorNativeInstance != null && ReflectorLicense.ReflectorNativeInstance.CheckLicenseKey(key);
        }

        /// <summary>
        /// The key's letters and digits in upper case, in groups of four joined by dashes: " abcd
        /// efgh-ijkl " gives "ABCD-EFGH-IJKL". Null stays null.
        /// </summary>
        public static string FormatLicense(string key)
        {
            if (key == null)
            {
                return null;
            }

            string characters = new string(key.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            List<string> groups = new List<string>();
            for (int i = 0; i < characters.Length; i += 4)
            {
                groups.Add(characters.Substring(i, Math.Min(4, characters.Length - i)));
            }
            return string.Join("-", groups);
        }

        /// <summary>
        /// Reports the key's activation to the callback: it succeeds only for a key the engine accepts.
        /// </summary>
        public void PhoneHome(string key, ISQLicenseValidationCallback callback)
        {
            if (ReflectorLicense.CheckLicenseIsValid(key))
            {
                callback.SQLicensePhoneHomeDidSucceedCallback();
            }
            else
            {
                callback.SQLicensePhoneHomeDidFailCallback();
            }
        }

        /// <summary>
        /// Reports to the callback whether the key is blacklisted: a key the engine refuses fails
        /// validation, and one it accepts is not on its blacklist.
        /// </summary>
        public void ValidateBL(string key, ISQLicenseValidationCallback callback)
        {
            if (ReflectorLicense.CheckLicenseIsValid(key))
            {
                callback.SQLicenseValidateDidSucceedCallback(key, false);
            }
            else
            {
                callback.SQLicenseValidateDidFailCallback();
            }
        }
    }
}
