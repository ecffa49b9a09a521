/*
 * Declares the sqlite-net row types for the local database and wrappers for sync results, all
 * nested in SMdb, so they are named SMdb.UserTable and so on. Each ...List class holds one
 * downloaded result as a single string, and the ...Table class beside it gives the column shape
 * rows are stored in; sqlite-net names each table after its class unless told otherwise. The user,
 * project, org, setting, rate, location, resource and schedule tables take their primary key from
 * the value the caller sets, while clock and time entry rows get a key generated by SQLite on
 * insert.
 */
using SQLite;

namespace SelteDex
{
    public class SMdb
    {
        /// <summary>
        /// The constructor sets nothing, so an SMdb instance holds no connection or data.
        /// </summary>
        public SMdb()
        {

        }

        #region User
        #region UserList
        /// <summary>
        /// Holds the user sync result as one string, next to its row type UserTable.
        /// </summary>
        public class UserList
        {
            public String getsyncuserslistResult { get; set; }
        }

        public class UserTable
        {
            /// <summary>
            /// A [PrimaryKey] without AutoIncrement keeps the id the caller sets; sqlite-net's
            /// Insert fails with a constraint error on an id already present, while InsertOrReplace
            /// overwrites that row.
            /// </summary>
            [PrimaryKey]
            public long id { get; set; }
            public string code { get; set; }
            public string name { get; set; }
            public string password { get; set; }
            public long org { get; set; }
            public long iclass { get; set; }
            public bool active { get; set; }
            public DateTime modified { get; set; }
        }
        #endregion
        #endregion

        #region Clocking

        /// <summary>
        /// Local row for a clock event: its first nine columns match ClockInOutDetails by name, and
        /// clockstatus, processed, clockOrg and eID are extra, while the session, quantity,
        /// resource, scrap, org and device fields of ClockInOutDetails have no column here.
        /// </summary>
        public class ClockInOutTable
        {
            /// <summary>
            /// With AutoIncrement, sqlite-net leaves id out of the INSERT, lets SQLite assign it
            /// and writes it back into the object: inserting an object with id 0 into a table whose
            /// ids have reached 41 leaves id at 42.
            /// </summary>
            [PrimaryKey, AutoIncrement]
            public long id { get; set; }
            public long iuserID { get; set; }
            public long iprojectID { get; set; }
            public string latitude { get; set; }
            public string longitude { get; set; }
            public string description { get; set; }
            public string notes { get; set; }
            public byte[] picture { get; set; }
            public string clocktime { get; set; }
            /// <summary>
            /// sqlite-net stores these bools as integers 0 and 1, so raw SQL filters compare with 0
            /// or 1.
            /// </summary>
            public bool clockstatus { get; set; }
            public bool processed { get; set; }
            public long clockOrg { get; set; }
            /// <summary>
            /// eID is a column separate from the generated id, with the same name and type as the
            /// eID of TimeEntryTable.
            /// </summary>
            public long eID { get; set; }
        }
        #endregion

        #region TimeEntry
        /// <summary>
        /// Local row for a time entry, matching TimeEntryRow column for column except that it adds
        /// the generated id, iLevel, iClockInID, iClockOutID and processed, and has no sessionid.
        /// </summary>
        public class TimeEntryTable
        {
            [PrimaryKey, AutoIncrement]
            public long id { get; set; }
            public long eID { get; set; }
            public string eDescription { get; set; }
            public string eEffectiveDate { get; set; }
            public string eFinish { get; set; }
            /// <summary>
            /// sqlite-net stores decimal columns as floating point, so a value such as 0.1 hours
            /// reads back as the nearest double rather than an exact decimal; the same holds for
            /// eQty and eScrap.
            /// </summary>
            public decimal eHours { get; set; }
            public string eLocalFinish { get; set; }
            public string eLocalStart { get; set; }
            public long eLocation { get; set; }
            /// <summary>
            /// Each level has a numeric id column (eOrgN, eProjectN) and a text column (sOrgN,
            /// sProjectN); orgs run to level 3, with eOrg3 and sOrg3 placed at the end, and
            /// projects to level 2.
            /// </summary>
            public long eOrg0 { get; set; }
            public long eOrg1 { get; set; }
            public long eOrg2 { get; set; }
            public long eProject0 { get; set; }
            public long eProject1 { get; set; }
            public long eProject2 { get; set; }
            public decimal eQty { get; set; }
            public long eRate { get; set; }
            public long eResource { get; set; }
            public decimal eScrap { get; set; }
            public string eStart { get; set; }
            public long eUserid { get; set; }
            public string sLocation { get; set; }
            public string sOrg0 { get; set; }
            public string sOrg1 { get; set; }
            public string sOrg2 { get; set; }
            public string sProject0 { get; set; }
            public string sProject1 { get; set; }
            public string sProject2 { get; set; }
            public string sRate { get; set; }
            public string sResource { get; set; }
            public long iEntryMode { get; set; }
            public string eNote { get; set; }
            public long iLevel { get; set; }
            /// <summary>
            /// iClockInID and iClockOutID have the same long type as ClockInOutTable.id.
            /// </summary>
            public long iClockInID { get; set; }
            public long iClockOutID { get; set; }
            public long eOrg3 { get; set; }
            public string sOrg3 { get; set; }
            public bool processed { get; set; }
        }

        #endregion

        #region documents
        #region ProjectList
        /// <summary>
        /// Holds the project sync result as one string, next to ProjectTable.
        /// </summary>
        public class ProjectList
        {
            public String getsyncprojectslistResult { get; set; }
        }

        /// <summary>
        /// Project rows keyed by the supplied id; level0 to level9 hold ten long values, the same
        /// count as iProject0 to iProject9 in ProjectDetails.
        /// </summary>
        public class ProjectTable
        {
            [PrimaryKey]
            public long id { get; set; }
            public string code { get; set; }
            public string desc { get; set; }
            public long customer { get; set; }
            public long level0 { get; set; }
            public long level1 { get; set; }
            public long level2 { get; set; }
            public long level3{ get; set; }
            public long level4 { get; set; }
            public long level5 { get; set; }
            public long level6 { get; set; }
            public long level7 { get; set; }
            public long level8 { get; set; }
            public long level9 { get; set; }
            public bool selectable { get; set; }
            public bool activity { get; set; }
            public string itemcode { get; set; }
            /// <summary>
            /// float keeps about seven significant digits, so a value like 12345.678 may read back
            /// as 12345.677 or similar.
            /// </summary>
            public float itemquantity { get; set; }
            public float itemlabourbomrate { get; set; }
            public string itemorder { get; set; }
            public long iclass { get; set; }
            public string custom1 { get; set; }
            public string custom2 { get; set; }
            public string custom3 { get; set; }
            public string custom4 { get; set; }
            public string custom5 { get; set; }
            public string custom6 { get; set; }
            public string custom7 { get; set; }
            public string custom8 { get; set; }
            public string custom9 { get; set; }
            public string custom10 { get; set; }
            public int status { get; set; }
            public bool batch { get; set; }
            /// <summary>
            /// date, lastupdated and modified are text here, unlike the DateTime modified columns
            /// of the other tables, so sorting or comparing them follows string rules unless they
            /// are parsed.
            /// </summary>
            public string date { get; set; }
            public string lastupdated { get; set; }
            public bool active { get; set; }
            public string modified { get; set; }
        }
        #endregion

        #region OrgList
        /// <summary>
        /// Holds the org sync result as one string, next to OrgTable.
        /// </summary>
        public class OrgList
        {
            public String getsyncorgslistResult { get; set; }
        }

        /// <summary>
        /// level0 to level9 give the same ten levels as iOrg0 to iOrg9 in UserOrg.
        /// </summary>
        public class OrgTable
        {
            [PrimaryKey]
            public long id { get; set; }
            public string code { get; set; }
            public string desc { get; set; }
            public long level0 { get; set; }
            public long level1 { get; set; }
            public long level2 { get; set; }
            public long level3 { get; set; }
            public long level4 { get; set; }
            public long level5 { get; set; }
            public long level6 { get; set; }
            public long level7 { get; set; }
            public long level8 { get; set; }
            public long level9 { get; set; }
            public bool selectable { get; set; }
            public bool active { get; set; }
            public DateTime modified { get; set; }
        }
        #endregion

        #region SettingList
        public class SettingList
        {
            public String getsyncsettingslistResult { get; set; }
        }

        /// <summary>
        /// Name and value pairs with a user column; only id is unique, so the same name can appear
        /// on several rows for different users.
        /// </summary>
        public class SettingTable
        {
            [PrimaryKey]
            public long id { get; set; }
            public string name { get; set; }
            public string value { get; set; }
            public long user { get; set; }
            public bool active { get; set; }
            public DateTime modified { get; set; }
        }
        #endregion

        #region RateList
        public class RateList
        {
            public String getsyncrateslistResult { get; set; }
        }

        /// <summary>
        /// Rates, locations and resources share one shape, id, code, desc, active and modified, and
        /// locations and resources add an int type.
        /// </summary>
        public class RateTable
        {
            [PrimaryKey]
            public long id { get; set; }
            public string code { get; set; }
            public string desc { get; set; }
            public bool active { get; set; }
            public DateTime modified { get; set; }
        }
        #endregion

        #region LocationList
        public class LocationList
        {
            public String getsynclocationslistResult { get; set; }
        }

        public class LocationTable
        {
            [PrimaryKey]
            public long id { get; set; }
            public string code { get; set; }
            public string desc { get; set; }
            public int type { get; set; }
            public bool active { get; set; }
            public DateTime modified { get; set; }
        }
        #endregion

        #region ResourceList
        public class ResourceList
        {
            public String getsyncresourceslistResult { get; set; }
        }

        public class ResourceTable
        {
            [PrimaryKey]
            public long id { get; set; }
            public string code { get; set; }
            public string desc { get; set; }
            public int type { get; set; }
            public bool active { get; set; }
            public DateTime modified { get; set; }
        }
        #endregion
        #endregion

        #region schedule
        /// <summary>
        /// Keyed by iSID as supplied; ScheduleRow has the same thirteen properties by name and
        /// type, so rows from this table can be read into either class. sTentative, sSick and
        /// sSkipped are bools despite their prefix.
        /// </summary>
        public class ScheduleTable
        {
            [PrimaryKey]
            public long iSID { get; set; }
            public long iUserid { get; set; }
            public string sDate { get; set; }
            public string sStart { get; set; }
            public string sEnd { get; set; }
            public string sComments { get; set; }
            public string sTimeCode { get; set; }
            public string sEmployeeName { get; set; }
            public string sColour { get; set; }
            public bool sTentative { get; set; }
            public bool sSick { get; set; }
            public bool sSkipped { get; set; }
            public bool active { get; set; }
        }
        #endregion

        #region OfflineMode
        /// <summary>
        /// The offline mode result arrives as a string, not a bool.
        /// </summary>
        public class OfflineMode
        {
            public String offlinemodeenabledResult { get; set; }
        }

        /// <summary>
        /// Its single value property has the name and type of SettingTable.value, so a sqlite-net
        /// Query&lt;SettingValue&gt; that selects only that column fills it.
        /// </summary>
        public class SettingValue
        {
            public string value { get; set; }
        }

        #endregion

        #region AccrualSummaryTable
        /// <summary>
        /// Same five columns as AccrualCode. Without a [PrimaryKey], sqlite-net can insert and
        /// query these rows but cannot Update or Delete a single object, and two rows may share a
        /// type.
        /// </summary>
        public class AccrualSummaryTable
        {
            public string type { get; set; }
            public decimal available { get; set; }
            public decimal taken { get; set; }
            public decimal remaining { get; set; }
            public decimal carryover { get; set; }        
        }
        #endregion
    }

}
