/*
 * Opens two SQLite connections to the same database file, one synchronous and one asynchronous,
 * and creates any missing tables before any other method runs. It then exposes select, lookup,
 * insert, update and delete calls for each stored record type, mostly as pairs: the plain method
 * uses the synchronous connection and the Async one uses the asynchronous connection. Project and
 * organisation rows record their ancestry in columns level0 through level9. The hierarchy queries
 * filter on those columns to list direct children, and join the table back onto itself through
 * them to resolve every ancestor's code in one row. Time entries, schedules and pick lists are
 * read into display row objects by copying fields across.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using SelteDex;
using static SelteDex.SMdb;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics;

namespace SelteDex
{
	/// <summary>
	/// Both connections are assigned only in the constructor, so an instance whose constructor
	/// threw never exists and every method can rely on both being open.
	/// </summary>
	public class SMDatabase
	{
		/// <summary>
		/// Used by every Async method. Because it is readonly, it can only be set in the
		/// constructor.
		/// </summary>
		readonly SQLiteAsyncConnection databaseAsync;
        /// <summary>
        /// Used by all synchronous methods and by every hand-written SQL query. GetProjectLevel,
        /// GetSubProjectList, GetUserOrg and the other helpers that call back into this class all
        /// run on this connection.
        /// </summary>
        SQLiteConnection database;

        public List<SMdb.OrgTable> orgExists { get; private set; }

        /// <summary>
        /// sqlite-net's CreateTable creates a table when it is absent and adds new mapped columns
        /// to an existing one, so running this on every start is idempotent. The second constructor
        /// argument is sqlite-net's storeDateTimeAsTicks flag.
        /// </summary>
        public SMDatabase(string dbPath)
        {
            try
            {
                database = new SQLiteConnection(dbPath, true);

                database.CreateTable<SMdb.UserTable>();
                database.CreateTable<SelteDex.LayoutDetails>();
                database.CreateTable<SMdb.ClockInOutTable>();
                database.CreateTable<SMdb.TimeEntryTable>();
                database.CreateTable<SMdb.ProjectTable>();
                database.CreateTable<SMdb.OrgTable>();
                database.CreateTable<SMdb.SettingTable>();
                database.CreateTable<SMdb.RateTable>();
                database.CreateTable<SMdb.LocationTable>();
                database.CreateTable<SMdb.ResourceTable>();
                database.CreateTable<SMdb.ScheduleTable>();

                // The async connection repeats the table creation on the same file. Each .Wait()
                // blocks, so the constructor returns only after every table exists, and code that
                // runs afterwards does not race the schema setup.
                databaseAsync = new SQLiteAsyncConnection(dbPath, true);

                databaseAsync.CreateTableAsync<SMdb.UserTable>().Wait();
                databaseAsync.CreateTableAsync<SelteDex.LayoutDetails>().Wait();
                databaseAsync.CreateTableAsync<SMdb.ClockInOutTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.TimeEntryTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.ProjectTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.OrgTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.SettingTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.RateTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.LocationTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.ResourceTable>().Wait();
                databaseAsync.CreateTableAsync<SMdb.ScheduleTable>().Wait();
            }
            catch (Exception ex)
            {
                // Any failure to open the file or create a table propagates to whoever constructs
                // the object.
                throw ex;
            }
        }

        /// <summary>
        /// sqlite-net returns Created when the table had to be made and Migrated when it already
        /// existed, so the result tells the caller which case applied. These Exists methods may add
        /// columns as a side effect.
        /// </summary>
        public CreateTableResult UserTableExists()
        {
            return database.CreateTable<SMdb.UserTable>();
        }

        public CreateTableResult LayoutTableExists()
        {
            return database.CreateTable<SelteDex.LayoutDetails>();
        }

        public CreateTableResult ClockInOutTableExists()
        {
            return database.CreateTable<SMdb.ClockInOutTable>();
        }

        public CreateTableResult TimeEntryTableExists()
        {
            return database.CreateTable<SMdb.TimeEntryTable>();
        }

        public CreateTableResult ProjectTableExists()
        {
            return database.CreateTable<SMdb.ProjectTable>();
        }

        public CreateTableResult OrgTableExists()
        {
            return database.CreateTable<SMdb.OrgTable>();
        }

        public CreateTableResult SettingTableExists()
        {
            return database.CreateTable<SMdb.SettingTable>();
        }


        /* User Table */
        public List<UserTable> SelectUsers()
		{
            try
            {
                // ToList loads every user row into memory. Any exception is passed on to the
                // caller.
                return database.Table<UserTable>().ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UserTable LookupUser(long id)
        {
            // FirstOrDefault yields null when no user has this id, so callers such as GetUserOrg
            // must expect null.
            return database.Table<UserTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<UserTable> LookupUserAsync(long id)
        {
            return await databaseAsync.Table<UserTable>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        public List<UserTable> LogonUser(string sCode, string sPassword)
        {
            try
            {
                // Code and password are bound as parameters and must both match exactly on a row
                // with active = 1. The result is an empty list when nothing matches, so callers
                // test Count rather than null.
                return database.Query<UserTable>("select * from UserTable where code = ? and password = ? and active = 1", sCode, sPassword);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> UpdateUserAsync(UserTable user)
        {
            // sqlite-net matches the row by primary key and returns the number of rows changed,
            // which is 0 when no row has that key.
            return await databaseAsync.UpdateAsync(user);
        }

        public int UpdateUser(UserTable user)
        {
            try
            {
                return database.Update(user);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> InsertUserAsync(UserTable user)
        {
            // Returns the count of rows inserted. For an auto-increment primary key, sqlite-net
            // also writes the new key back into the passed object.
            return await databaseAsync.InsertAsync(user);
        }

        public int InsertUser(UserTable user)
        {
            try
            {
                return database.Insert(user);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task<int> DeleteUserAsync(UserTable user)
        {
            return await databaseAsync.DeleteAsync(user);
        }

        public int DeleteUser(UserTable user)
        {
            return database.Delete(user);
        }



        /* Layout Methods */
        public List<SelteDex.LayoutDetails> LookupLayout(string sFormname)
        {
            // Returns every layout row stored under the given form name, or an empty list when
            // there are none.
            return database.Table<LayoutDetails>().Where(i => i.form == sFormname).ToList();
        }

        /// <summary>
        /// Despite its name, this returns the row itself, or null when no layout has that id.
        /// </summary>
        public async Task<SelteDex.LayoutDetails> LayoutExistsAsync(long id)
        {
            return await databaseAsync.Table<LayoutDetails>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        public SelteDex.LayoutDetails LayoutExists(long id)
        {
            return database.Table<LayoutDetails>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<int> UpdateLayoutAsync(SelteDex.LayoutDetails layout)
        {
            return await databaseAsync.UpdateAsync(layout);
        }

        public int UpdateLayout(LayoutDetails layout)
        {
            return database.Update(layout);
        }

        public async Task<int> InsertLayoutAsync(SelteDex.LayoutDetails layout)
        {
            return await databaseAsync.InsertAsync(layout);
        }

        public int InsertLayout(SelteDex.LayoutDetails layout)
        {
            try
            {
                return database.Insert(layout);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteLayoutAsync(SelteDex.LayoutDetails layout)
        {
            return await databaseAsync.DeleteAsync(layout);
        }

        public int DeleteLayout(SelteDex.LayoutDetails layout)
        {
            return database.Delete(layout);
        }


        /* Clock In/Out Methods */
        public List<SMdb.ClockInOutTable> SelectClockInOutTable()
        {
            // Starts with an empty list. A query that throws is rethrown, so the caller never sees
            // this placeholder on failure.
            List<SMdb.ClockInOutTable> inOutDetails = new List<SMdb.ClockInOutTable>();

            try
            {
                inOutDetails = database.Table<SMdb.ClockInOutTable>().ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return inOutDetails;
        }

        public SMdb.ClockInOutTable LookupClockInOutTable(long id)
        {
            return database.Table<SMdb.ClockInOutTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public int UpdateClockInOutTable(SMdb.ClockInOutTable inOutDetails)
        {
            return database.Update(inOutDetails);
        }

        /// <summary>
        /// Insert returns the affected row count, not the key. When that count is positive, the
        /// method returns the object's id instead, which sqlite-net fills in for an auto-increment
        /// key. For example, a count of 1 with a new id of 57 returns 57. A return of 0 means
        /// nothing was stored.
        /// </summary>
        public long InsertClockInOutTable(SMdb.ClockInOutTable inOutDetails)
        {
            long iResult = 0L;
            try
            {
                iResult = database.Insert(inOutDetails);
                if (iResult > 0)
                {
                    iResult = inOutDetails.id;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are absorbed here, so callers must treat 0 as failure; there is no
                // exception to catch.
                iResult = 0L;
            }
            return iResult;
        }

        public int DeleteClockInOutTable(SMdb.ClockInOutTable inOutDetails)
        {
            return database.Delete(inOutDetails);
        }

        /// <summary>
        /// The task is handed back without awaiting, so any error surfaces when the caller awaits
        /// it.
        /// </summary>
        public Task<int> DeleteClockInOutTableAsync(SMdb.ClockInOutTable inOutDetails)
        {
            return databaseAsync.DeleteAsync(inOutDetails);
        }


        /* Time Entry Table */
        public List<SMdb.TimeEntryTable> SelectTimeEntryTable()
        {
            try
            {
                // Loads every time entry row. Exceptions reach the caller.
                return database.Table<SMdb.TimeEntryTable>().ToList();                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds display rows for one user's time entries. It queries by eUserid, drops rows whose
        /// iLevel is 1, and copies the remaining fields one by one into a fresh TimeEntryRow. Any
        /// exception during the query or the copy yields an empty list rather than a partial one.
        /// </summary>
        public List<TimeEntryRow> GetUserEntries(long iUserid)
		{
			List<SMdb.TimeEntryTable> inOutDetails = new List<SMdb.TimeEntryTable>();
			List<TimeEntryRow> result = new List<TimeEntryRow>();

			try
			{
                TimeEntryRow row = new TimeEntryRow();
				foreach (SMdb.TimeEntryTable inOut in database.Table<SMdb.TimeEntryTable>().Where(i => i.eUserid == iUserid).ToList())
				{
					// iLevel 1 is the level that Lookup_Unallocated_Entry and
					// Lookup_Allocated_Entry search for open entries, so those rows never appear
					// in this list.
					if (inOut.iLevel != 1)
					{
						row = new TimeEntryRow();
						row.eDescription = inOut.eDescription;
						row.eEffectiveDate = inOut.eEffectiveDate;
						row.eFinish = inOut.eFinish;
						row.eHours = inOut.eHours;
						// When eID is 0 the local id stands in for it. A row with eID 0 and id 12
						// shows 12, while a row with eID 3401 shows 3401. LookupTimeEntryTable
						// searches eID first and then id, so it can resolve either value.
						row.eID = inOut.eID == 0 ? inOut.id : inOut.eID;
						row.eLocalFinish = inOut.eLocalFinish;
						row.eLocalStart = inOut.eLocalStart;
						row.eLocation = inOut.eLocation;
						row.eOrg0 = inOut.eOrg0;
						row.eOrg1 = inOut.eOrg1;
						row.eOrg2 = inOut.eOrg2;
                        row.eProject0 = inOut.eProject0;
						row.eProject1 = inOut.eProject1;
						row.eProject2 = inOut.eProject2;
						row.eQty = inOut.eQty;
						row.eRate = inOut.eRate;
						row.eResource = inOut.eResource;
						row.eScrap = inOut.eScrap;
						// A null or empty start becomes "" so that display code never receives
						// null.
						row.eStart = string.IsNullOrEmpty(inOut.eStart) ? "" : inOut.eStart.ToString(); 
						row.eUserid = inOut.eUserid;
						row.sLocation = inOut.sLocation;
						row.sOrg0 = inOut.sOrg0;
						row.sOrg1 = inOut.sOrg1;
						row.sOrg2 = inOut.sOrg2;
						row.sProject0 = inOut.sProject0;
						row.sProject1 = inOut.sProject1;
						row.sProject2 = inOut.sProject2;
						row.sRate = inOut.sRate;
						row.sResource = inOut.sResource;
                        row.iEntryMode = inOut.iEntryMode;
                        row.eNote = inOut.eNote;
                        row.eOrg3 = inOut.eOrg3;
                        row.sOrg3 = inOut.sOrg3;

                        result.Add(row);
					}
				}
			}
            catch (Exception ex)
            {
                // Discards rows already added, so a failure returns nothing rather than a
                // truncated list.
                result = new List<TimeEntryRow>();
            }			

			return result;
		}

		/// <summary>
		/// Searches by eID first and falls back to the local id. A row whose eID equals the number
		/// therefore wins over a different row whose id equals it. Any exception returns null, the
		/// same result as "not found".
		/// </summary>
		public SMdb.TimeEntryTable LookupTimeEntryTable(long id)
		{
			SMdb.TimeEntryTable inOutDetails = null;
            try
            {
                // With id 12 and no row carrying eID 12, this returns null, and the next query
                // finds the row whose id is 12.
                inOutDetails = database.Table<SMdb.TimeEntryTable>().Where(i => i.eID == id).FirstOrDefault();
                if (inOutDetails == null)
                {
                    inOutDetails = database.Table<SMdb.TimeEntryTable>().Where(i => i.id == id).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                inOutDetails = null;
            }
            
			return inOutDetails;
		}

		/// <summary>
		/// Returns the first entry linked to that clock-in record, or null when none is.
		/// </summary>
		public Task<SMdb.TimeEntryTable> LookupTimeEntryTableByClockInIDAsync(long id)
		{
			return databaseAsync.Table<SMdb.TimeEntryTable>().Where(i => i.iClockInID == id).FirstOrDefaultAsync();
        }

		/// <summary>
		/// Returns the first entry linked to that clock-out record, or null when none is.
		/// </summary>
		public Task<SMdb.TimeEntryTable> LookupTimeEntryTableByClockOutIDAsync(long id)
		{
			return databaseAsync.Table<SMdb.TimeEntryTable>().Where(i => i.iClockOutID == id).FirstOrDefaultAsync();
		}

		/// <summary>
		/// Returns 0 both when no row has the key and when the update throws, so the two cases
		/// cannot be told apart.
		/// </summary>
		public int UpdateTimeEntryTable(SMdb.TimeEntryTable inOutDetails)
		{
            try
            {
                return database.Update(inOutDetails);
            }
            catch (Exception ex)
            {
                return 0;
            }
		}

		/// <summary>
		/// Not wrapped in a try block. Errors come out of the returned task.
		/// </summary>
		public Task<int> UpdateTimeEntryTableAsync(SMdb.TimeEntryTable inOutDetails)
		{
			return databaseAsync.UpdateAsync(inOutDetails);
		}

        /// <summary>
        /// Follows the same scheme as InsertClockInOutTable: on success the new id is returned, and
        /// 0 means the insert failed or threw.
        /// </summary>
        public long InsertTimeEntryTable(SMdb.TimeEntryTable inOutDetails)
		{
            long iResult = 0L;
			try
			{
                iResult = database.Insert(inOutDetails);
                if (iResult > 0)
                {
                    iResult = inOutDetails.id;
                }
            }
            catch (Exception ex)
			{
                iResult = 0L;
			}
			return iResult;
		}

		/// <summary>
		/// Returns the deleted row count widened to long, or 0 when the delete throws.
		/// </summary>
		public long DeleteTimeEntryTable(SMdb.TimeEntryTable inOutDetails) 
		{
            try
            {
                return database.Delete(inOutDetails);
            }
            catch (Exception ex)
            {
                return 0;
            }
		}

		public Task<int> DeleteTimeEntryTableAsync(SMdb.TimeEntryTable inOutDetails)
		{
			return databaseAsync.DeleteAsync(inOutDetails);
		}


		/// <summary>
		/// Finds at most one started, unfinished entry for the user with no project: level 1,
		/// eProject0 = 0, a start time, no finish time, and hours not above zero. The result is a
		/// list of zero or one rows. SQLite column names ignore case, so ilevel matches the iLevel
		/// property.
		/// </summary>
		public List<SMdb.TimeEntryTable> Lookup_Unallocated_Entry(long iUserID)
		{
			try
			{
				return database.Query<SMdb.TimeEntryTable>("select * from TimeEntryTable where eUserid = ? and ilevel = 1 and eProject0 = 0 and eLocalStart IS NOT NULL and eLocalFinish IS NULL and eHours <= 0.00 limit 1;", iUserID);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// This is the counterpart of Lookup_Unallocated_Entry. It uses the same open-entry
		/// conditions but requires eProject0 to be non-zero, so it finds the user's open entry that
		/// already has a project.
		/// </summary>
		public List<SMdb.TimeEntryTable> Lookup_Allocated_Entry(long iUserID)
		{
			try
			{
				return database.Query<SMdb.TimeEntryTable>("select * from TimeEntryTable where eUserid = ? and ilevel = 1 and eProject0 <> 0 and eLocalStart IS NOT NULL and eLocalFinish IS NULL and eHours <= 0.00 limit 1", iUserID);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}



		/* Project Table Methods */
		public async Task<SMdb.ProjectTable> LookupProjectAsync(long id)
		{
			// Returns null when no project has this id.
			return await databaseAsync.Table<SMdb.ProjectTable>().Where(i => i.id == id).FirstOrDefaultAsync();
		}

        public SMdb.ProjectTable LookupProject(long id)
        {
            // GetProjectLevel relies on this returning null for an unknown id.
            return database.Table<SMdb.ProjectTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<int> UpdateProjectAsync(SMdb.ProjectTable project)
		{
			return await databaseAsync.UpdateAsync(project);
		}

		public int UpdateProject(SMdb.ProjectTable project)
		{
			return database.Update(project);
		}

		public async Task<int> InsertProjectAsync(SMdb.ProjectTable project)
		{
			return await databaseAsync.InsertAsync(project);
		}

		public int InsertProject(SMdb.ProjectTable project)
		{
            try
            {
                return database.Insert(project);
            }
            catch (Exception ex)
            {
                throw ex;
            }
		}

		public async Task<int> DeleteProjectAsync(SMdb.ProjectTable project)
		{
			return await databaseAsync.DeleteAsync(project);
		}

		public int DeleteProject(SMdb.ProjectTable project)
		{
			return database.Delete(project);
		}



		/// <summary>
		/// Lists active top-level projects, meaning those with level1 = 0, whose code or
		/// description contains sCode. Only id, code and desc are selected, so every other
		/// ProjectTable property keeps its default. A null sCode throws at Trim, and that exception
		/// is rethrown.
		/// </summary>
		public List<ProjectLevelDetails> GetProjectList(string sCode, int iLoadMode)
		{
			List<ProjectLevelDetails> projList = new List<ProjectLevelDetails>();
            try
            {
                string loadMode = "";
                // iLoadMode 1 keeps projects whose code casts to integer 1, and 2 keeps all
                // others. Any other value leaves the filter empty and keeps every project.
                // SQLite's CAST takes the leading numeric part, so "1" and "001" both give 1,
                // while "A1" gives 0.
                if (iLoadMode == 1)
                    loadMode = "and cast(code as int) = 1 ";
                else if (iLoadMode == 2)
                    loadMode = "and cast(code as int) <> 1 ";

				// The search text is bound as parameters and wrapped in %, so "12" becomes "%12%".
				// SQLite's LIKE ignores case for ASCII letters. Rows with a null code always pass
				// because of the IS NULL branch.
				List<SMdb.ProjectTable> projs = database.Query<SMdb.ProjectTable>("select id, code, desc from ProjectTable where active = 1 and level1 = 0 " + loadMode + "and (code IS NULL or code like ? or desc like ?);", "%" + sCode.Trim() + "%", "%" + sCode.Trim() + "%");

				if (projs.Count > 0)
				{
					ProjectLevelDetails project = new ProjectLevelDetails();
					foreach (SMdb.ProjectTable p in projs)
					{
						project = new ProjectLevelDetails();
						project.projid = p.id;
						project.projcode = p.code;
						project.projdescrip = p.desc;
						projList.Add(project);
					}
				}
				return projList;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}

		/// <summary>
		/// Lists the direct, active children of a project, ordered by code. Returns an empty list
		/// when GetProjectLevel reports -1, 0 (no level column set) or 10 (no column below level9).
		/// </summary>
		public List<ProjectLevelDetails> GetSubProjectList(long iProjectID)
		{
			List<ProjectLevelDetails> projList = new List<ProjectLevelDetails>();
			try
			{
				// The child level is one past the deepest non-zero level column, and the query
				// treats the project's own id as the value in that column. For a project with
				// level0 = 5 and level1 = 42, the child level is 2, and children are the rows with
				// level1 = 42, a non-zero level2, and level3 = 0.
				int iChildLevel = GetProjectLevel(iProjectID);
				if (iChildLevel > 0 && iChildLevel < 10)
				{
                    List<SMdb.ProjectTable> projs = new List<SMdb.ProjectTable>();

                    // No level10 column exists, so for level 9 the test that the next level is
                    // empty is dropped.
                    if (iChildLevel == 9)
                    {
                        projs = database.Query<SMdb.ProjectTable>("select id, code, desc, selectable from ProjectTable where level8 = ? and level9 <> 0 and active = 1 order by code", iProjectID);
                    }
                    else 
                    {
                        // The column numbers and the id are concatenated into the SQL text. For
                        // child level 3 and project 42 the condition reads "level2 = 42 and level3
                        // <> 0 and level4 = 0", which restricts the result to direct children and
                        // excludes grandchildren.
                        string sQuery = "select id, code, desc, selectable from ProjectTable where level" + (iChildLevel - 1).ToString() +
                                        " = " + iProjectID.ToString() + " and level" + (iChildLevel).ToString() + " <> 0 and level" + (iChildLevel + 1).ToString() + " = 0 and active = 1 order by code";

                        projs = database.Query<SMdb.ProjectTable>(sQuery);
                    }

					if (projs.Count > 0)
					{
						ProjectLevelDetails project = new ProjectLevelDetails();
						foreach (SMdb.ProjectTable p in projs)
						{
							project = new ProjectLevelDetails();
							project.projid = p.id;
							project.projcode = p.code;
							// A null description becomes "" for display.
							project.projdescrip = string.IsNullOrEmpty(p.desc) ? "" : p.desc;
							projList.Add(project);
						}
					}
				}
				else
				{
					projList = new List<ProjectLevelDetails>();
				}
			}
			catch (Exception ex)
			{
				projList = new List<ProjectLevelDetails>();
				// Rethrows after resetting the list, so the caller gets the exception rather than
				// an empty result.
				throw ex;
			}
			return projList;
		}

		/// <summary>
		/// Returns the level at which this project's children sit. It scans level9 down to level0,
		/// takes the index of the first non-zero column, and adds one. All columns zero gives 0,
		/// only level0 set gives 1, and level9 set gives 10. An unknown id leaves p null; the
		/// member access then throws, and the catch returns -1.
		/// </summary>
		public int GetProjectLevel(long iProjectID)
		{
			int iChildLevel = -1;

			try
			{
				SMdb.ProjectTable p = LookupProject(iProjectID);
				if (p.level9 != 0)
				{
					// The leading zeros are ordinary decimal literals, because C# has no octal
					// notation, so 09 is simply 9.
					iChildLevel = 09;
				}
				else if (p.level8 != 0)
				{
					iChildLevel = 08;
				}
				else if (p.level7 != 0)
				{
					iChildLevel = 07;
				}
				else if (p.level6 != 0)
				{
					iChildLevel = 06;
				}
				else if (p.level5 != 0)
				{
					iChildLevel = 05;
				}
				else if (p.level4 != 0)
				{
					iChildLevel = 04;
				}
				else if (p.level3 != 0)
				{
					iChildLevel = 03;
				}
				else if (p.level2 != 0)
				{
					iChildLevel = 02;
				}
				else if (p.level1 != 0)
				{
					iChildLevel = 01;
				}
				else if (p.level0 != 0)
				{
					iChildLevel = 00;
				}
				// The increment applies on every path. For example, level3 as the deepest non-zero
				// column gives 3 + 1 = 4, and no non-zero column gives -1 + 1 = 0.
				iChildLevel++;
			}
            catch (Exception ex)
            {
                iChildLevel = -1;
            }

			return iChildLevel;
		}

		/// <summary>
		/// Returns the project's ten ancestor ids and their codes in one row. It joins ProjectTable
		/// to itself once per level column. The joins are left joins, so a zero level column yields
		/// a null code instead of dropping the row. An unknown id returns a ProjectDetails holding
		/// default values.
		/// </summary>
		public ProjectDetails GetProjectDetail(long iProjectID)
		{
			ProjectDetails project = new ProjectDetails();
			try
			{
				string sql = "select " +
								"P.level0 as iProject0, " +
								"P.level1 as iProject1, " +
								"P.level2 as iProject2, " +
								"P.level3 as iProject3, " +
								"P.level4 as iProject4, " +
								"P.level5 as iProject5, " +
								"P.level6 as iProject6, " +
								"P.level7 as iProject7, " +
								"P.level8 as iProject8, " +
								"P.level9 as iProject9, " +
								"P0.code AS sProject0, " +
								"P1.code AS sProject1, " +
								"P2.code AS sProject2, " +
								"P3.code AS sProject3, " +
								"P4.code AS sProject4, " +
								"P5.code AS sProject5, " +
								"P6.code AS sProject6, " +
								"P7.code AS sProject7, " +
								"P8.code AS sProject8, " +
								"P9.code AS sProject9 " +
							  "from ProjectTable P " +
							  "left join ProjectTable P0 on P0.id = P.level0 " +
							  "left join ProjectTable P1 on P1.id = P.level1 " +
							  "left join ProjectTable P2 on P2.id = P.level2 " +
							  "left join ProjectTable P3 on P3.id = P.level3 " +
							  "left join ProjectTable P4 on P4.id = P.level4 " +
							  "left join ProjectTable P5 on P5.id = P.level5 " +
							  "left join ProjectTable P6 on P6.id = P.level6 " +
							  "left join ProjectTable P7 on P7.id = P.level7 " +
							  "left join ProjectTable P8 on P8.id = P.level8 " +
							  "left join ProjectTable P9 on P9.id = P.level9 " +
							 "where P.id = " + iProjectID.ToString();

				// sqlite-net maps result columns to properties by name, which is why every column
				// is aliased to match ProjectDetails exactly.
				List<ProjectDetails> projs = database.Query<ProjectDetails>(sql);
				if (projs.Count > 0)
				{
					project = projs[0];
				}
			}
			catch (Exception ex)
			{
				project = new ProjectDetails();
				throw ex;
			}

			return project;
		}





		/* Organization Table Methods */
		public async Task<SMdb.OrgTable> LookupOrgAsync(long id)
		{
			return await databaseAsync.Table<SMdb.OrgTable>().Where(i => i.id == id).FirstOrDefaultAsync();
		}

		public SMdb.OrgTable LookupOrg(long id)
		{
			return database.Table<SMdb.OrgTable>().Where(i => i.id == id).FirstOrDefault();
		}

		public async Task<int> UpdateOrgAsync(SMdb.OrgTable org)
		{
			return await databaseAsync.UpdateAsync(org);
		}

		public int UpdateOrg(SMdb.OrgTable org)
		{
			return database.Update(org);
		}

		public async Task<int> InsertOrgAsync(SMdb.OrgTable org)
		{
			return await databaseAsync.InsertAsync(org);
		}

		public int InsertOrg(SMdb.OrgTable org)
		{
			try
			{
				return database.Insert(org);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public async Task<int> DeleteOrgAsync(SMdb.OrgTable org)
		{
			return await databaseAsync.DeleteAsync(org);
		}

		public int DeleteOrg(SMdb.OrgTable org)
		{
			return database.Delete(org);
		}

		/// <summary>
		/// Lists the active organisations directly under one parent. iLevel 0 to 3 chooses which
		/// level column holds the parent and which of org0 to org3 supplies its id; the other
		/// arguments are ignored. Any other iLevel lists the top-level organisations instead, those
		/// with level1 = 0.
		/// </summary>
		public List<CodeDetails> GetSubOrgList(int iLevel, long org0, long org1, long org2, long org3)
		{
			List<CodeDetails> orgList = new List<CodeDetails>();
			try
			{
				List<SMdb.OrgTable> orgs = new List<SMdb.OrgTable>();

				string sql = "select id, code, desc from OrgTable ";

				string sWhere = "";
				switch (iLevel)
				{
					case 0:
						sWhere = "where level0 = " + org0.ToString() + " and level1 <> 0 and level2 = 0 ";
						break;
					case 1:
						// For example, iLevel 1 with org1 = 7 selects rows where level1 = 7,
						// level2 is set and level3 is 0. That means children of organisation 7 and
						// not deeper descendants.
						sWhere = "where level1 = " + org1.ToString() + " and level2 <> 0 and level3 = 0 ";
						break;
					case 2:
						sWhere = "where level2 = " + org2.ToString() + " and level3 <> 0 and level4 = 0 ";
						break;
					case 3:
						sWhere = "where level3 = " + org3.ToString() + " and level4 <> 0 and level5 = 0 ";
						break;
					default:
						sWhere = "where level1 = 0 ";
						break;

				}

				sql += sWhere;
				// Each WHERE fragment ends in a space, so this "and" clause joins onto it
				// correctly. Results are sorted by code and then by description.
				sql += "and active = 1 order by code, desc";

				orgs = database.Query<SMdb.OrgTable>(sql);

				CodeDetails org = new CodeDetails();
				if (orgs.Count > 0)
				{
					foreach (SMdb.OrgTable o in orgs)
					{
						org = new CodeDetails();
						org.id = o.id;
						org.code = o.code;
						// A null description becomes "" for display.
						org.descrip = string.IsNullOrEmpty(o.desc) ? "" : o.desc;
						orgList.Add(org);
					}
				}
				else
				{
					orgList = new List<CodeDetails>();
				}
			}
			catch (Exception ex)
			{
				orgList = new List<CodeDetails>();
				throw ex;
			}
			return orgList;
		}

		/// <summary>
		/// Resolves the user's organisation and returns that organisation's ten ancestor ids and
		/// codes in one row, using the same self-join technique as GetProjectDetail. An unknown
		/// user makes LookupUser return null, and the resulting exception is rethrown. An
		/// organisation id with no matching row returns a default UserOrg.
		/// </summary>
		public UserOrg GetUserOrg(long iUserID)
		{
			UserOrg org = new UserOrg();
			try
			{
				long orgID = LookupUser(iUserID).org;

				string sql = @"select 
	                    		   O.level0 as iOrg0, 
	                    		   O.level1 as iOrg1, 
	                    		   O.level2 as iOrg2, 
	                    		   O.level3 as iOrg3, 
	                    		   O.level4 as iOrg4, 
	                    		   O.level5 as iOrg5, 
	                    		   O.level6 as iOrg6, 
	                    		   O.level7 as iOrg7, 
	                    		   O.level8 as iOrg8, 
	                    		   O.level9 as iOrg9, 
	                    		   O0.code AS sOrg0, 
	                    		   O1.code AS sOrg1, 
	                    		   O2.code AS sOrg2, 
	                    		   O3.code AS sOrg3, 
	                    		   O4.code AS sOrg4, 
	                    		   O5.code AS sOrg5, 
	                    		   O6.code AS sOrg6, 
	                    		   O7.code AS sOrg7, 
	                    		   O8.code AS sOrg8, 
	                    		   O9.code AS sOrg9 
	                    		   from OrgTable O 
	                    		   left join OrgTable O0 on O0.id = O.level0 
	                    		   left join OrgTable O1 on O1.id = O.level1 
	                    		   left join OrgTable O2 on O2.id = O.level2 
	                    		   left join OrgTable O3 on O3.id = O.level3 
	                    		   left join OrgTable O4 on O4.id = O.level4 
	                    		   left join OrgTable O5 on O5.id = O.level5 
	                    		   left join OrgTable O6 on O6.id = O.level6 
	                    		   left join OrgTable O7 on O7.id = O.level7 
	                    		   left join OrgTable O8 on O8.id = O.level8 
	                    		   left join OrgTable O9 on O9.id = O.level9 
	                    		   where O.id = " + orgID.ToString();

				// Column aliases such as iOrg0 and sOrg0 must match UserOrg property names for
				// sqlite-net to fill them.
				List<UserOrg> orgs = database.Query<UserOrg>(sql);
				if (orgs.Count > 0)
				{
					org = orgs[0];
				}
			}
			catch (Exception ex)
			{
				org = new UserOrg();
				throw ex;
			}

			return org;
		}



        /* Setting Table Methods */
        public async Task<SMdb.SettingTable> LookupSettingByIDAsync(long id)
        {
            return await databaseAsync.Table<SMdb.SettingTable>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        public SMdb.SettingTable LookupSettingByID(long id)
        {
            return database.Table<SMdb.SettingTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<int> UpdateSettingAsync(SMdb.SettingTable setting)
        {
            return await databaseAsync.UpdateAsync(setting);
        }

        public int UpdateSetting(SMdb.SettingTable setting)
        {
            return database.Update(setting);
        }

        public async Task<int> InsertSettingAsync(SMdb.SettingTable setting)
        {
            return await databaseAsync.InsertAsync(setting);
        }

        public int InsertSetting(SMdb.SettingTable setting)
        {
            try
            {
                return database.Insert(setting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteSettingAsync(SMdb.SettingTable setting)
        {
            return await databaseAsync.DeleteAsync(setting);
        }

        public int DeleteSetting(SMdb.SettingTable setting)
        {
            return database.Delete(setting);
        }

        /// <summary>
        /// Reads only the value column of the first active setting with that name. The result is ""
        /// when no active row exists.
        /// </summary>
        public string LookupSettingToString(string sSettingName)
        {
            string sResult = "";

            List<SMdb.SettingTable> settings = database.Query<SMdb.SettingTable>("select value from SettingTable where name = ? and active = 1", sSettingName);
            if (settings.Count > 0)
            {
                sResult = Convert.ToString(settings[0].value);
            }

            return sResult;
        }

        /// <summary>
        /// A missing setting returns -1, which separates it from a stored 0. A stored value that
        /// Convert.ToInt32 cannot convert throws to the caller.
        /// </summary>
        public int LookupSettingToInt(string sSettingName)
        {            
            int iResult = -1;

            List<SMdb.SettingTable> settings = database.Query<SMdb.SettingTable>("select value from SettingTable where name = ? and active = 1", sSettingName);
            if (settings.Count > 0)
            {
                iResult = Convert.ToInt32(settings[0].value);
            }

            return iResult;
        }

        /// <summary>
        /// A missing setting returns false. If the value is text, Convert.ToBoolean accepts only
        /// "true" or "false" in any case, and anything else throws to the caller.
        /// </summary>
        public bool LookupSettingToBool(string sSettingName)
        {
            bool bResult = false;

            List<SMdb.SettingTable> settings = database.Query<SMdb.SettingTable>("select value from SettingTable where name = ? and active = 1", sSettingName);
            if (settings.Count > 0)
            {
                bResult = Convert.ToBoolean(settings[0].value);
            }

            return bResult;
        }


        /* Rate Table Methods */
        public async Task<SMdb.RateTable> LookupRateByIDAsync(long id)
        {
            // Returns null when no rate has this id.
            return await databaseAsync.Table<SMdb.RateTable>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        public SMdb.RateTable LookupRateByID(long id)
        {
            return database.Table<SMdb.RateTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<int> UpdateRateAsync(SMdb.RateTable rate)
        {
            return await databaseAsync.UpdateAsync(rate);
        }

        public int UpdateRate(SMdb.RateTable rate)
        {
            return database.Update(rate);
        }

        public async Task<int> InsertRateAsync(SMdb.RateTable rate)
        {
            return await databaseAsync.InsertAsync(rate);
        }

        public int InsertRate(SMdb.RateTable rate)
        {
            try
            {
                return database.Insert(rate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteRateAsync(SMdb.RateTable rate)
        {
            return await databaseAsync.DeleteAsync(rate);
        }

        public int DeleteRate(SMdb.RateTable rate)
        {
            return database.Delete(rate);
        }


        /* Locaiton Table Methods */
        public async Task<SMdb.LocationTable> LookupLocationByIDAsync(long id)
        {
            // Returns null when no location has this id.
            return await databaseAsync.Table<SMdb.LocationTable>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        public SMdb.LocationTable LookupLocationByID(long id)
        {
            return database.Table<SMdb.LocationTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<int> UpdateLocationAsync(SMdb.LocationTable location)
        {
            return await databaseAsync.UpdateAsync(location);
        }

        public int UpdateLocation(SMdb.LocationTable location)
        {
            return database.Update(location);
        }

        public async Task<int> InsertLocationAsync(SMdb.LocationTable location)
        {
            return await databaseAsync.InsertAsync(location);
        }

        public int InsertLocation(SMdb.LocationTable location)
        {
            try
            {
                return database.Insert(location);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteLocationAsync(SMdb.LocationTable location)
        {
            return await databaseAsync.DeleteAsync(location);
        }

        public int DeleteLocation(SMdb.LocationTable location)
        {
            return database.Delete(location);
        }



        /* Resource Table Methods */
        public async Task<SMdb.ResourceTable> LookupResourceByIDAsync(long id)
        {
            // Returns null when no resource has this id.
            return await databaseAsync.Table<SMdb.ResourceTable>().Where(i => i.id == id).FirstOrDefaultAsync();
        }

        public SMdb.ResourceTable LookupResourceByID(long id)
        {
            return database.Table<SMdb.ResourceTable>().Where(i => i.id == id).FirstOrDefault();
        }

        public async Task<int> UpdateResourceAsync(SMdb.ResourceTable resource)
        {
            return await databaseAsync.UpdateAsync(resource);
        }

        public int UpdateResource(SMdb.ResourceTable resource)
        {
            return database.Update(resource);
        }

        public async Task<int> InsertResourceAsync(SMdb.ResourceTable resource)
        {
            return await databaseAsync.InsertAsync(resource);
        }

        public int InsertResource(SMdb.ResourceTable resource)
        {
            try
            {
                return database.Insert(resource);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteResourceAsync(SMdb.ResourceTable resource)
        {
            return await databaseAsync.DeleteAsync(resource);
        }

        public int DeleteResource(SMdb.ResourceTable resource)
        {
            return database.Delete(resource);
        }


        /* General Methods for Popups */
        public List<CodeDetails> GetPickList(string sTable)
        {
            List<CodeDetails> codeList = new List<CodeDetails>();
            CodeDetails pickItem = new CodeDetails();
            try
            {
                switch (sTable)
                {
                    case "rate":
                        foreach (var rate in database.Table<SMdb.RateTable>().ToList())
                        {
                            pickItem = new CodeDetails();
                            pickItem.id = rate.id;
                            pickItem.code = rate.code;
                            // A null description becomes "" in every case, so the list never
                            // carries null descriptions.
                            pickItem.descrip = string.IsNullOrEmpty(rate.desc) ? "" : rate.desc;
                            codeList.Add(pickItem);
                        }
                        break;

                    case "location":
                        foreach (var location in database.Table<SMdb.LocationTable>().ToList())
                        {
                            pickItem = new CodeDetails();
                            pickItem.id = location.id;
                            pickItem.code = location.code;
                            pickItem.descrip = string.IsNullOrEmpty(location.desc) ? "" : location.desc;
                            codeList.Add(pickItem);
                        } 
                        break;

                    case "org":
                        foreach (var org in database.Table<SMdb.OrgTable>().Where(i => i.level1 == 0).ToList())
                        {
                            pickItem = new CodeDetails();
                            pickItem.id = org.id;
                            pickItem.code = org.code;
                            pickItem.descrip = string.IsNullOrEmpty(org.desc) ? "" : org.desc;
                            codeList.Add(pickItem);
                        }
                        break;

                    case "resource":
                        foreach (var resource in database.Table<SMdb.ResourceTable>().ToList())
                        {
                            pickItem = new CodeDetails();
                            pickItem.id = resource.id;
                            pickItem.code = resource.code;
                            pickItem.descrip = string.IsNullOrEmpty(resource.desc) ? "" : resource.desc;
                            codeList.Add(pickItem);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                codeList = new List<CodeDetails>();
                // Rethrows after clearing the list, so a failed read reaches the caller as an
                // exception.
                throw ex;
            }
            return codeList;
        }




        /* Schedule Methods */
        public async Task<SMdb.ScheduleTable> LookupScheduleByIDAsync(long id)
        {
            // Schedule rows are keyed by iSID rather than id. The result is null when none
            // matches.
            return await databaseAsync.Table<SMdb.ScheduleTable>().Where(i => i.iSID == id).FirstOrDefaultAsync();
        }

        public SMdb.ScheduleTable LookupScheduleByID(long id)
        {
            return database.Table<SMdb.ScheduleTable>().Where(i => i.iSID == id).FirstOrDefault();
        }

        public async Task<int> UpdateScheduleAsync(SMdb.ScheduleTable schedule)
        {
            return await databaseAsync.UpdateAsync(schedule);
        }

        public int UpdateSchedule(SMdb.ScheduleTable schedule)
        {
            return database.Update(schedule);
        }

        public async Task<int> InsertScheduleAsync(SMdb.ScheduleTable schedule)
        {
            return await databaseAsync.InsertAsync(schedule);
        }

        public int InsertSchedule(SMdb.ScheduleTable schedule)
        {
            try
            {
                return database.Insert(schedule);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteScheduleAsync(SMdb.ScheduleTable schedule)
        {
            return await databaseAsync.DeleteAsync(schedule);
        }

        public int DeleteSchedule(SMdb.ScheduleTable schedule)
        {
            return database.Delete(schedule);
        }


        /// <summary>
        /// Copies every schedule row for the user into a ScheduleRow, including inactive ones,
        /// because nothing filters on active. The result comes back in the order sqlite-net returns
        /// the rows, and any exception is rethrown.
        /// </summary>
        public List<ScheduleRow> GetUserSchedule(long iUserid)
        {
            List<ScheduleRow> result = new List<ScheduleRow>();
            List<SMdb.ScheduleTable> schedules = new List<SMdb.ScheduleTable>();

            try
            {
                ScheduleRow row = new ScheduleRow();
                foreach (SMdb.ScheduleTable schedule in database.Table<SMdb.ScheduleTable>().Where(i => i.iUserid == iUserid).ToList())
                {
                    row = new ScheduleRow();
                    row.active = schedule.active;
                    row.iSID = schedule.iSID;
                    row.iUserid = schedule.iUserid;
                    row.sColour = schedule.sColour;
                    row.sComments = schedule.sComments;
                    row.sDate = schedule.sDate;
                    row.sEmployeeName = schedule.sEmployeeName;
                    row.sEnd = schedule.sEnd;
                    row.sSick = schedule.sSick;
                    row.sSkipped = schedule.sSkipped;
                    row.sStart = schedule.sStart;
                    row.sTentative = schedule.sTentative;
                    row.sTimeCode = schedule.sTimeCode;

                    result.Add(row);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }


        /* Accrual Code Table Methods */
        public async Task<int> InsertAccrualSummaryAsync(AccrualCode accrualCode)
        {
            // Insert, update and delete for accrual data pass AccrualCode objects, so sqlite-net
            // uses the table mapped to that type.
            return await databaseAsync.InsertAsync(accrualCode);
        }

        public int InsertAccrualSummary(AccrualCode accrualCode)
        {
            try
            {
                return database.Insert(accrualCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteAccrualSummaryAsync(AccrualCode accrualCode)
        {
            return await databaseAsync.DeleteAsync(accrualCode);
        }

        public int DeleteAccrualSummary(AccrualCode accrualCode)
        {
            return database.Delete(accrualCode);
        }

        public async Task<int> UpdateAccrualSummaryAsync(AccrualCode accrualCode)
        {
            return await databaseAsync.UpdateAsync(accrualCode);
        }

        public int UpdateAccrualSummary(AccrualCode accrualCode)
        {
            return database.Update(accrualCode);
        }


        /// <summary>
        /// Matches on the type column and returns the first row, or null when no row has that type.
        /// </summary>
        public async Task<SMdb.AccrualSummaryTable> LookupAccrualCodeAsync(string sAccCode)
        {
            return await databaseAsync.Table<SMdb.AccrualSummaryTable>().Where(i => i.type == sAccCode).FirstOrDefaultAsync();
        }

        public SMdb.AccrualSummaryTable LookupAccrualCode(string sAccCode)
        {
            return database.Table<SMdb.AccrualSummaryTable>().Where(i => i.type == sAccCode).FirstOrDefault();
        }
    }
}
