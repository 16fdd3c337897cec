/*
 * Holds laser power ramp steps and their nesting. Each PowerProfileParam step has a start power,
 * an end power (both in percent) and a time in milliseconds, with defaults 100, 100 and 1. Steps
 * are grouped into a PowerProfile, profiles into a PowerProfilesList, and TopRootObject holds a
 * list of those lists at the top. Scalar and list accessors lock on their own instance. The two
 * Copy methods build independent copies of a step or a whole profile.
 */
using System.Collections.Generic;
using MahApps.Metro.Controls;
using PropertyTools.DataAnnotations;
using Newtonsoft.Json;




namespace AuroraLaser
{
    public class PowerProfileParam
    {
        public PowerProfileParam()
        {
        }

        #region 레이저 제어물
        /// <summary>
        /// Stored as given: no setter here checks a range, so values below 0 or above 100 are kept
        /// unchanged.
        /// </summary>
        private double m_startPowerPercent = 100;
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("1. Start Power(%)")]
        [Description("Start Power(%)")]
        public double StartPowerPercent
        {
            // Each accessor locks on the instance, so a read and a write of the same field from
            // different threads don't interleave.
            get { lock (this) { return m_startPowerPercent; } }
            set { lock (this) { m_startPowerPercent = value; } }
        }

        private double m_endPowerPercent = 100;
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("2. End Power(%)")]
        [Description("End Power(%)")]
        public double EndPowerPercent
        {
            get { lock (this) { return m_endPowerPercent; } }
            set { lock (this) { m_endPowerPercent = value; } }
        }

        /// <summary>
        /// Step duration in milliseconds, as the display name states; it defaults to 1.
        /// </summary>
        private double m_time = 1;
        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("3. Time(msec)")]
        [Description("Time(msec)")]
        public double Time
        {
            get { lock (this) { return m_time; } }
            set { lock (this) { m_time = value; } }
        }
        #endregion

        /// <summary>
        /// Assigns the three values field by field from acopy, which must be non-null. It reads
        /// acopy's fields directly and takes neither instance's lock.
        /// </summary>
        public void Copy(PowerProfileParam acopy)
        {
            this.m_startPowerPercent = acopy.m_startPowerPercent;
            this.m_endPowerPercent = acopy.m_endPowerPercent;
            this.m_time = acopy.m_time;
        }
    }

    public class TopRootObject
    {
        public List<PowerProfilesList> PowerProfilesLists { get; set; }
    }

    public class PowerProfile
    {
        /// <summary>
        /// Starts as an empty list rather than null, so Copy can clear and add without a check; the
        /// setter can still replace it.
        /// </summary>
        private List<PowerProfileParam> m_powerProfileParams = new List<PowerProfileParam>();

        public List<PowerProfileParam> PowerProfileParams
        {
            get
            {
                // The lock covers only fetching the reference. The caller gets the live list, so
                // adding to it changes this profile.
                lock (this) { return m_powerProfileParams; }
            }
            set
            {
                lock (this) { m_powerProfileParams = value; }
            }
        }

        /// <summary>
        /// Replaces the steps held with deep copies of the source steps. An empty source leaves this
        /// profile with no steps.
        /// </summary>
        public void Copy(PowerProfile acopy)
        {
            m_powerProfileParams.Clear();
            for (int i = 0; i < acopy.m_powerProfileParams.Count; i++)
            {
                // Adds a fresh step, then copies into the last element. A source with 3 steps
                // yields 3 new PowerProfileParam objects, so later edits leave the source
                // unchanged.
                m_powerProfileParams.Add(new PowerProfileParam());
                m_powerProfileParams[m_powerProfileParams.Count - 1].Copy(acopy.m_powerProfileParams[i]);
            }
        }
    }

    public class PowerProfilesList
    {
        /// <summary>
        /// Starts empty; as with PowerProfile, the getter hands out the live list.
        /// </summary>
        private List<PowerProfile> m_powerProfiles = new List<PowerProfile>();

        public List<PowerProfile> PowerProfiles
        {
            get
            {
                lock (this) { return m_powerProfiles; }
            }
            set
            {
                lock (this) { m_powerProfiles = value; }
            }
        }
    }
}
