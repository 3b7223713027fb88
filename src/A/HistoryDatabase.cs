/*
 * Stores rows of several kinds in an SQLite file through System.Data.SQLite and reads them back
 * through ReadMessageEntry, ReadTrafficEntry and ReadEventEntry. Every method opens its own
 * short-lived connection through OpenConnection. The methods that add, trim or clear rows also
 * write a fresh tick string into a version row under one of three keys. The paged readers compare
 * that version with the one held in the caller's Q object, so a page -5 poll can return null
 * instead of reading again. Paged reads, statistics and date purges share syncRoot, and the other
 * methods do not take it.
 */
using System;
using System.Data.SQLite;
using System.Collections;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace A
{
	public class HistoryDatabase
	{
		public const long an = -1L;
		public const long ao = -2L;
		public const long ap = -3L;
		/// <summary>
		/// Page value -4. It is not -5 or -6, so the readers copy it into paging.E, where the lower
		/// clamp turns it into 1. Page 1 is then loaded with each row inserted at the front, so the
		/// rows come back in the reverse of the query order.
		/// </summary>
		public const long aq = -4L;
		/// <summary>
		/// Page value -5, the refresh poll. It keeps paging.E as it is and does not reset
		/// paging.bf. It is the only page value that can skip the reload when the stored version
		/// string equals paging.bg.
		/// </summary>
		public const long E = -5L;
		/// <summary>
		/// Page value -6. It reloads whatever page paging.E already holds, clamped to the new page
		/// count. It never takes the unchanged-version shortcut that -5 has.
		/// </summary>
		public const long F = -6L;
		public const string ar = "1";
		public const string at = "2";
		public const string au = "3";

		/// <summary>
		/// With createDatabase true, the constructor builds the schema through CreateTables. It
		/// then grants the built-in Users group Modify rights on the database file (only if that
		/// file did not exist when construction began) and on the journal file, and finally runs
		/// amg. Failures in those last three steps are logged through log.A and construction goes
		/// on. An exception from CreateTables is not caught and leaves the constructor. With
		/// createDatabase false, only the connection string is set, and nothing on disk is touched.
		/// </summary>
		public HistoryDatabase(string databaseFile, OC log, bool createDatabase)
		{
			// The journal path is the database path plus a fixed suffix. It is used only for the
			// second access rule below.
			string journalFile = databaseFile + GE.A(25081);
			if (createDatabase)
			{
				// The connection string is fixed text around the file path. The creating path and
				// the non-creating path differ only in the closing suffix.
				connectionString = GE.A(2145) + databaseFile + GE.A(2170);
				// Taken before CreateTables opens the database, so isNewFile reflects the file as
				// it was when the constructor started, not after the schema step.
				bool isNewFile = !System.IO.File.Exists(databaseFile);
				CreateTables();
				if (isNewFile)
				{
					try
					{
						System.Security.AccessControl.FileSecurity accessControl = System.IO.File.GetAccessControl(databaseFile);
						// Adds an Allow rule with Modify rights for the well-known BuiltinUsers
						// SID on top of the existing ACL, then writes the ACL back. Any exception
						// from reading or writing the ACL is only logged.
						accessControl.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
						System.IO.File.SetAccessControl(databaseFile, accessControl);
					}
					catch (System.Exception ex)
					{
						log.A(System.DateTime.Now, OC.C, ex.Message, ex.ToString());
					}
				}
				// This rule is attempted on every creating construction, whether the database file
				// is new or not. A failure is logged and construction continues with amg.
				try
				{
					System.Security.AccessControl.FileSecurity accessControl = System.IO.File.GetAccessControl(journalFile);
					accessControl.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
					System.IO.File.SetAccessControl(journalFile, accessControl);
				}
				catch (System.Exception ex)
				{
					log.A(System.DateTime.Now, OC.C, ex.Message, ex.ToString());
				}
				try
				{
					// amg runs the same single statement that the three clear methods run after
					// their commit. A failure here is logged and does not stop construction.
					amg();
				}
				catch (System.Exception ex)
				{
					log.A(System.DateTime.Now, OC.C, ex.Message, ex.ToString());
				}
			}
			else
			{
				// On this path no schema, permission or amg step runs, so the tables and version
				// rows must already exist for the readers and writers to work.
				connectionString = GE.A(2145) + databaseFile + GE.A(2211);
			}
		}

		/// <summary>
		/// Guards the paged readers, the statistics method and the three date purges against each
		/// other. The insert, lookup, export and clear methods open their connections without
		/// taking it.
		/// </summary>
		private readonly object syncRoot = new object();
		/// <summary>
		/// Set once in the constructor and used unchanged by every connection this class opens.
		/// </summary>
		private string connectionString;
		/// <summary>
		/// When true, every insert batch is followed by a trim statement bound to the matching Max
		/// value. A limit of zero or less then skips the inserts, but the trim still runs.
		/// </summary>
		private bool limitHistory;

		public bool LimitHistory
		{
			get
			{
				return limitHistory;
			}
			set
			{
				limitHistory = value;
			}
		}

		/// <summary>
		/// Read only when LimitHistory is true. It is bound as the trim parameter after each
		/// message insert batch. Example: with LimitHistory true and 0 here, new messages are not
		/// inserted, but the trim still runs with 0.
		/// </summary>
		private int maxMessageHistory = 10000;

		public int MaxMessageHistory
		{
			get
			{
				return maxMessageHistory;
			}
			set
			{
				maxMessageHistory = value;
			}
		}

		/// <summary>
		/// Same rule as maxMessageHistory, applied by the traffic insert method C(ArrayList) to its
		/// own trim statement.
		/// </summary>
		private int maxTrafficHistory = 10000;

		public int MaxTrafficHistory
		{
			get
			{
				return maxTrafficHistory;
			}
			set
			{
				maxTrafficHistory = value;
			}
		}

		/// <summary>
		/// Same rule, applied by the event insert method D(ArrayList). That method also receives
		/// the zero-row insert errors produced by A(ArrayList).
		/// </summary>
		private int maxEventHistory = 10000;

		public int MaxEventHistory
		{
			get
			{
				return maxEventHistory;
			}
			set
			{
				maxEventHistory = value;
			}
		}

		public enum P
		{
			A,
			B,
			C,
			D
		}

		/// <summary>
		/// Grouping choice for the statistics method A(string, string, T). A, C, D, E and F each
		/// pick their own group column, while B shares the default column. B through F also change
		/// how each group key is turned into a label, and A shows the key as it comes.
		/// </summary>
		public enum T
		{
			A,
			B,
			C,
			D,
			E,
			F
		}

		/// <summary>
		/// Paging state that a caller keeps between calls and passes by ref to the paged readers A,
		/// B and C. They read G, E and bg as input, and they overwrite D, F, E, B, bf and bg as
		/// output; the message reader also raises C.
		/// </summary>
		public class Q
		{
			public Q()
			{
			}

			/// <summary>
			/// Number of rows matching the current filters, set from the count query on each
			/// reload. It is left as it was when a -5 poll skips the reload.
			/// </summary>
			public long D;

			/// <summary>
			/// Page count, equal to D divided by G rounded up. The readers raise it to at least 1
			/// before returning, even after an error.
			/// </summary>
			public long F;

			/// <summary>
			/// Smallest row id seen. It is reset to long.MaxValue before any non-poll page is read,
			/// but a -5 poll only lowers it. It therefore holds the lowest id seen since the last
			/// full load.
			/// </summary>
			public long bf = long.MaxValue;

			/// <summary>
			/// Largest row id on the last loaded page. It is reset to long.MinValue whenever the
			/// page query returns rows; with no rows it keeps its old value.
			/// </summary>
			public long B = long.MinValue;

			/// <summary>
			/// Largest cp value seen by the message reader. It is only ever raised and never reset,
			/// so it stays a running maximum across calls and pages.
			/// </summary>
			public long C = long.MinValue;

			/// <summary>
			/// Last version string read for the reader's key. A -5 poll compares it with the stored
			/// version to decide whether the reload can be skipped.
			/// </summary>
			public string bg = "";

			/// <summary>
			/// Current page, counted from one. It starts at 1 and is clamped to the range 1 to F on
			/// each reload.
			/// </summary>
			public long E = 1L;

			/// <summary>
			/// Page size. The readers clamp it to the range 10 to 1000 before dividing, so 5
			/// becomes 10, 5000 becomes 1000, and 0 cannot divide by zero.
			/// </summary>
			public long G = 100L;

			/// <summary>
			/// Returns a new Q with all eight fields copied. A caller can use it to keep a snapshot
			/// before passing the original by ref.
			/// </summary>
			public HistoryDatabase.Q A()
			{
				HistoryDatabase.Q copy = new HistoryDatabase.Q();
				copy.bf = bf;
				copy.B = B;
				copy.C = C;
				copy.bg = bg;
				copy.D = D;
				copy.E = E;
				copy.F = F;
				copy.G = G;
				return copy;
			}
		}

		/// <summary>
		/// Loads one page of message rows under syncRoot and inside one transaction. It reads the
		/// message version row and builds a condition from the filters. It counts the matching rows
		/// into paging.D, derives the page count and the clamped current page, then reads at most G
		/// rows starting at offset (E-1)*G. It returns null when a -5 poll finds the version
		/// unchanged, and a single OC.NC entry if opening, counting or reading throws. Otherwise it
		/// returns that page's rows, which may be an empty list.
		/// </summary>
		public System.Collections.ArrayList A(long page, string firstFilter, string secondFilter, string statusFilter, ref HistoryDatabase.Q paging)
		{
			System.Collections.ArrayList result = null;
			string condition = "";
			long offset = 0L;
			// Stays true unless a -5 poll finds an unchanged version. It also stays true when no
			// version row exists or when reading the version throws.
			bool reload = true;

			lock (this.syncRoot)
			{
				try
				{
					System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
					try
					{
						this.OpenConnection(connection);
						System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
						try
						{
							System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
							try
							{
								try
								{
									// Reads the stored version for the message key. The bound key
									// parameter stays on the command through the count query and
									// is removed only by the Clear that follows the count.
									command.CommandText = GE.A(926);
									command.Parameters.AddWithValue(GE.A(1056), GE.A(8382));
									System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
									try
									{
										if (reader.Read())
										{
											// A matching version matters only to a -5 poll. A
											// different version is copied into paging.bg, so the
											// next poll compares against the value just read.
											if ((string)reader[GE.A(8423)] == paging.bg)
											{
												// Only page -5 can skip the reload. Any other page
												// value reloads even when the version has not
												// changed, so -5 is the cheap refresh poll.
												// result stays null on this path unless the
												// version read threw.
												if (page == E)
												{
													reload = false;
												}
											}
											else
											{
												paging.bg = (string)reader[GE.A(8423)];
											}
										}
									}
									finally
									{
										if (reader != null)
										{
											reader.Dispose();
										}
									}
								}
								catch (System.Exception ex)
								{
									// A failed version read becomes an error entry here. But
									// reload is still true on this path, so the reload below
									// replaces this list, and the entry is not returned.
									OC.NC error = new OC.NC();
									error.A = System.DateTime.Now;
									error.jx = OC.C;
									error.B = ex.Message;
									error.C = ex.ToString();
									result = new System.Collections.ArrayList();
									result.Add(error);
								}
								if (reload)
								{
									result = new System.Collections.ArrayList();
									// Three specific status values map to fixed conditions with no
									// parameter. An empty value or the GE.A(8499) value adds no
									// status condition. Any other value uses a generic condition,
									// with the value bound after being wrapped on both sides in
									// the same fixed string.
									if (statusFilter == GE.A(8446))
									{
										condition = GE.A(8510);
									}
									else if (statusFilter == GE.A(8463))
									{
										condition = GE.A(8553);
									}
									else if (statusFilter == GE.A(8476))
									{
										condition = GE.A(8594);
									}
									else if (statusFilter != "" && statusFilter != GE.A(8499))
									{
										condition = GE.A(8635);
										command.Parameters.AddWithValue(GE.A(8797), GE.A(8812) + statusFilter + GE.A(8812));
									}
									// At most one of the two text filters takes part. firstFilter
									// wins when both are set, and secondFilter is used only when
									// firstFilter is empty. Each branch picks its own prefix,
									// depending on whether a status condition was already built.
									if (firstFilter == "" && secondFilter == "")
									{
										if (condition != "")
										{
											condition = GE.A(8815) + condition;
										}
									}
									else if (firstFilter != "")
									{
										if (condition != "")
										{
											condition = GE.A(8830) + condition;
										}
										else
										{
											condition = GE.A(8903);
										}
										command.Parameters.AddWithValue(GE.A(8966), firstFilter);
									}
									else if (secondFilter != "")
									{
										if (condition != "")
										{
											condition = GE.A(8987) + condition;
										}
										else
										{
											condition = GE.A(9068);
										}
										command.Parameters.AddWithValue(GE.A(9139), secondFilter);
									}
									// The count result is cast straight to long, so the count
									// query must produce a 64-bit integer or the cast throws into
									// the outer catch.
									command.CommandText = GE.A(9164) + condition;
									paging.D = (long)command.ExecuteScalar();
									command.Parameters.Clear();
									// G is clamped before the division, so a caller's 0 or
									// negative page size cannot cause a divide-by-zero or a
									// negative page count.
									if (paging.G < 10L)
									{
										paging.G = 10L;
									}
									if (paging.G > 1000L)
									{
										paging.G = 1000L;
									}
									// Ceiling division. With D = 25 and G = 10, 25 / 10 gives 2
									// and the remainder 5 bumps F to 3. With D = 0, F is 0 here
									// and is raised to 1 at the end.
									paging.F = paging.D / paging.G;
									if (paging.D % paging.G > 0L)
									{
										paging.F++;
									}
									// -5 and -6 keep the page already in paging.E. Any other
									// value, including -4 and other negatives, is taken as the
									// requested page and then clamped.
									if (page != E && page != F)
									{
										paging.E = page;
									}
									// The upper clamp runs first and the lower one second, so with
									// F = 0 (no matching rows) E ends at 1, not 0. Example: page 9
									// with F = 3 gives E = 3, and page -4 gives E = 1.
									if (paging.E > paging.F)
									{
										paging.E = paging.F;
									}
									if (paging.E < 1L)
									{
										paging.E = 1L;
									}
									// Example: E = 3 and G = 10 give offset 20, so rows 21 to 30
									// of the filtered list are read. E = 1 always gives offset 0.
									offset = (paging.E - 1L) * paging.G;
									// The page query wraps the same condition used for the count,
									// so it selects the same rows. All filter parameters, the size
									// and the offset are bound, whether or not the condition
									// refers to them.
									command.CommandText = GE.A(9229) + condition + GE.A(9278);
									command.Parameters.Clear();
									command.Parameters.AddWithValue(GE.A(8966), firstFilter);
									command.Parameters.AddWithValue(GE.A(9139), secondFilter);
									command.Parameters.AddWithValue(GE.A(8797), GE.A(8812) + statusFilter + GE.A(8812));
									command.Parameters.AddWithValue(GE.A(9385), paging.G);
									command.Parameters.AddWithValue(GE.A(9402), offset);
									System.Data.SQLite.SQLiteDataReader listReader = command.ExecuteReader();
									try
									{
										// bf is kept through a -5 poll but reset for any other
										// page, while B is reset whenever rows come back. When the
										// page is empty, both keep their previous values.
										if (listReader.HasRows)
										{
											if (page != E)
											{
												paging.bf = long.MaxValue;
											}
											paging.B = long.MinValue;
											while (listReader.Read())
											{
												// co feeds the id range in B and bf, and cp feeds
												// the running maximum in C.
												MessageQueue.X message = this.ReadMessageEntry(listReader);
												if (message.cp > paging.C)
												{
													paging.C = message.cp;
												}
												if (message.co > paging.B)
												{
													paging.B = message.co;
												}
												if (message.co < paging.bf)
												{
													paging.bf = message.co;
												}
												// For -4, each row goes to the front of the list, so
												// the returned order is the reverse of the query
												// order.
												if (page == aq)
												{
													result.Insert(0, message);
												}
												else
												{
													result.Add(message);
												}
											}
										}
									}
									finally
									{
										if (listReader != null)
										{
											listReader.Dispose();
										}
									}
								}
							}
							finally
							{
								if (command != null)
								{
									command.Dispose();
								}
							}
							// Committed only after the readers and the command are disposed. An
							// exception before this point skips the commit, and the transaction is
							// disposed without it.
							transaction.Commit();
						}
						finally
						{
							if (transaction != null)
							{
								transaction.Dispose();
							}
						}
					}
					finally
					{
						if (connection != null)
						{
							connection.Dispose();
						}
					}
				}
				catch (System.Exception ex)
				{
					OC.NC error = new OC.NC();
					error.A = System.DateTime.Now;
					error.jx = OC.C;
					error.B = ex.Message;
					error.C = ex.ToString();
					result = new System.Collections.ArrayList();
					result.Add(error);
				}
				// Runs on every path, including errors and skipped polls, so a caller never sees a
				// page count below 1.
				if (paging.F < 1L)
				{
					paging.F = 1L;
				}
			}
			return result;
		}

		/// <summary>
		/// Record inserted by B(ArrayList). bh defaults to -1 and bi to DateTime.MaxValue. The
		/// insert stores bi as null while it is MinValue or MaxValue.
		/// </summary>
		public class R
		{
			public R()
			{
			}

			public string A = "";

			public string B = "";

			public long bh = -1L;

			public string C = "";

			public string D = "";

			public string E = "";

			public string F = "";

			public string G = "";

			public string H = "";

			public string I = "";

			public string J = "";

			public string K = "";

			public System.DateTime bi = System.DateTime.MaxValue;
		}

		/// <summary>
		/// Pair built by ami. A is the stored entry found for the given message, or null when no
		/// row matched, and B is the message that was passed in.
		/// </summary>
		public class S
		{
			public S()
			{
			}

			public MessageQueue.X A;

			public MessageQueue.X B;
		}

		/// <summary>
		/// Traffic rows with the same version check, count, clamping and page arithmetic as the
		/// message reader A, but under the traffic version key. It has its own status rules, and it
		/// wraps secondFilter before binding. Rows are read by ReadTrafficEntry, and only di feeds
		/// paging.B and paging.bf, so paging.C is left untouched. Note that paging comes before
		/// statusFilter in this method's parameter list.
		/// </summary>
		public System.Collections.ArrayList B(long page, string firstFilter, string secondFilter, ref HistoryDatabase.Q paging, string statusFilter)
		{
			System.Collections.ArrayList result = null;
			string condition = "";
			long offset = 0L;
			bool reload = true;

			lock (this.syncRoot)
			{
				try
				{
					System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
					try
					{
						this.OpenConnection(connection);
						System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
						try
						{
							System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
							try
							{
								try
								{
									command.CommandText = GE.A(926);
									command.Parameters.AddWithValue(GE.A(1056), GE.A(9417));
									System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
									try
									{
										if (reader.Read())
										{
											// As in the message reader, only a -5 poll can stop
											// the reload, and any other page value reloads even
											// when the version is unchanged.
											if ((string)reader[GE.A(8423)] == paging.bg)
											{
												if (page == E)
												{
													reload = false;
												}
											}
											else
											{
												paging.bg = (string)reader[GE.A(8423)];
											}
										}
									}
									finally
									{
										if (reader != null)
										{
											reader.Dispose();
										}
									}
								}
								catch (System.Exception ex)
								{
									OC.NC error = new OC.NC();
									error.A = System.DateTime.Now;
									error.jx = OC.C;
									error.B = ex.Message;
									error.C = ex.ToString();
									result = new System.Collections.ArrayList();
									result.Add(error);
								}
								if (reload)
								{
									// No status condition when XF.A returns true for statusFilter
									// or when it equals the GE.A(8499) value. One other fixed
									// value maps to a fixed condition, and anything else goes
									// through the generic wrapped parameter.
									if (XF.A(statusFilter) || statusFilter == GE.A(8499))
									{
										condition = "";
									}
									else if (statusFilter == GE.A(9456))
									{
										condition = GE.A(9481);
									}
									else
									{
										condition = GE.A(8635);
										command.Parameters.AddWithValue(GE.A(8797), GE.A(8812) + statusFilter + GE.A(8812));
									}
									if (firstFilter == "" && secondFilter == "")
									{
										if (condition != "")
										{
											condition = GE.A(8815) + condition;
										}
									}
									else if (firstFilter != "")
									{
										if (condition != "")
										{
											condition = GE.A(8830) + condition;
										}
										else
										{
											condition = GE.A(8903);
										}
										command.Parameters.AddWithValue(GE.A(8966), firstFilter);
									}
									else if (secondFilter != "")
									{
										if (condition != "")
										{
											condition = GE.A(9566) + condition;
										}
										else
										{
											condition = GE.A(9653);
										}
										// secondFilter is bound wrapped in two fixed strings, both
										// here and in the page query below. The message reader
										// binds the same parameter as given.
										command.Parameters.AddWithValue(GE.A(9139), GE.A(9730) + secondFilter + GE.A(9735));
									}
									command.CommandText = GE.A(9740) + condition;
									paging.D = (long)command.ExecuteScalar();
									command.Parameters.Clear();
									if (paging.G < 10L)
									{
										paging.G = 10L;
									}
									if (paging.G > 1000L)
									{
										paging.G = 1000L;
									}
									// Same ceiling division as the message reader. Example: D =
									// 1000 and G = 1000 give F = 1 with no remainder, and D = 1001
									// gives F = 2.
									paging.F = paging.D / paging.G;
									if (paging.D % paging.G > 0L)
									{
										paging.F++;
									}
									if (page != E && page != F)
									{
										paging.E = page;
									}
									if (paging.E > paging.F)
									{
										paging.E = paging.F;
									}
									if (paging.E < 1L)
									{
										paging.E = 1L;
									}
									offset = (paging.E - 1L) * paging.G;
									// No second Clear is needed here, because the Clear right
									// after the count already removed every parameter.
									command.CommandText = GE.A(9803) + condition + GE.A(9278);
									command.Parameters.AddWithValue(GE.A(8966), firstFilter);
									command.Parameters.AddWithValue(GE.A(9139), GE.A(9730) + secondFilter + GE.A(9735));
									command.Parameters.AddWithValue(GE.A(8797), GE.A(8812) + statusFilter + GE.A(8812));
									command.Parameters.AddWithValue(GE.A(9385), paging.G);
									command.Parameters.AddWithValue(GE.A(9402), offset);
									// Created before the page query, so an error list from a
									// failed version read is replaced. If the query returns no
									// rows, an empty list comes back.
									result = new System.Collections.ArrayList();
									System.Data.SQLite.SQLiteDataReader listReader = command.ExecuteReader();
									try
									{
										if (listReader.HasRows)
										{
											// bf keeps its old value on a -5 poll, as in the
											// message reader, so it tracks the lowest di since the
											// last full load.
											if (page != E)
											{
												paging.bf = long.MaxValue;
											}
											paging.B = long.MinValue;
											while (listReader.Read())
											{
												MessageQueue.Y entry = this.ReadTrafficEntry(listReader);
												if (entry.di > paging.B)
												{
													paging.B = entry.di;
												}
												if (entry.di < paging.bf)
												{
													paging.bf = entry.di;
												}
												if (page == aq)
												{
													result.Insert(0, entry);
												}
												else
												{
													result.Add(entry);
												}
											}
										}
									}
									finally
									{
										if (listReader != null)
										{
											listReader.Dispose();
										}
									}
								}
							}
							finally
							{
								if (command != null)
								{
									command.Dispose();
								}
							}
							transaction.Commit();
						}
						finally
						{
							if (transaction != null)
							{
								transaction.Dispose();
							}
						}
					}
					finally
					{
						if (connection != null)
						{
							connection.Dispose();
						}
					}
				}
				catch (System.Exception ex)
				{
					OC.NC error = new OC.NC();
					error.A = System.DateTime.Now;
					error.jx = OC.C;
					error.B = ex.Message;
					error.C = ex.ToString();
					result = new System.Collections.ArrayList();
					result.Add(error);
				}
				if (paging.F < 1L)
				{
					paging.F = 1L;
				}
			}
			return result;
		}

		/// <summary>
		/// Event rows, with the same version shortcut, clamping and page arithmetic as the other
		/// two readers. Here the count query and the page condition are built separately, both text
		/// filters can apply together, and an optional type filter is added. Rows come from
		/// ReadEventEntry, and U.A feeds paging.B and paging.bf.
		/// </summary>
		public System.Collections.ArrayList C(long page, string firstFilter, string secondFilter, string typeFilter, ref HistoryDatabase.Q paging)
		{
			string condition = "";
			long offset = 0L;
			bool reload = true;

			System.Collections.ArrayList result = null;

			lock (this.syncRoot)
			{
				try
				{
					System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
					try
					{
						this.OpenConnection(connection);
						System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
						try
						{
							System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
							try
							{
								try
								{
									command.CommandText = GE.A(926);
									command.Parameters.AddWithValue(GE.A(1056), GE.A(9850));
									System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
									try
									{
										if (reader.Read())
										{
											if ((string)reader[GE.A(8423)] == paging.bg)
											{
												if (page == E)
												{
													reload = false;
												}
											}
											else
											{
												paging.bg = (string)reader[GE.A(8423)];
											}
										}
									}
									finally
									{
										if (reader != null)
										{
											reader.Dispose();
										}
									}
								}
								catch (System.Exception ex)
								{
									OC.NC error = new OC.NC();
									error.A = System.DateTime.Now;
									error.jx = OC.C;
									error.B = ex.Message;
									error.C = ex.ToString();
									result = new System.Collections.ArrayList();
									result.Add(error);
								}
								if (reload)
								{
									// Drops the version parameter, so only the parameters added
									// below are bound when the count runs.
									command.Parameters.Clear();
									// Four count-query shapes: no text filter, both filters, first
									// only, or second only. When typeFilter is set, the no-filter
									// shape appends the standalone type fragment and the other
									// three append the joining one.
									if (firstFilter == "" && secondFilter == "")
									{
										command.CommandText = GE.A(9881);
										if (typeFilter != "")
										{
											command.CommandText = command.CommandText + GE.A(9938);
										}
									}
									else if (firstFilter != "" && secondFilter != "")
									{
										command.CommandText = GE.A(9881) + GE.A(10295);
										if (typeFilter != "")
										{
											command.CommandText = command.CommandText + GE.A(10104);
										}
										command.Parameters.AddWithValue(GE.A(8966), firstFilter);
										command.Parameters.AddWithValue(GE.A(9139), secondFilter);
									}
									else if (firstFilter != "")
									{
										command.CommandText = GE.A(9993);
										if (typeFilter != "")
										{
											command.CommandText = command.CommandText + GE.A(10104);
										}
										command.Parameters.AddWithValue(GE.A(8966), firstFilter);
									}
									else if (secondFilter != "")
									{
										command.CommandText = GE.A(10155);
										if (typeFilter != "")
										{
											command.CommandText = command.CommandText + GE.A(10104);
										}
										command.Parameters.AddWithValue(GE.A(9139), secondFilter);
									}
									// The type parameter is bound for the count in every case,
									// including when typeFilter is empty and no fragment refers to
									// it.
									command.Parameters.AddWithValue(GE.A(10274), typeFilter);
									paging.D = (long)command.ExecuteScalar();
									command.Parameters.Clear();
									if (paging.G < 10L)
									{
										paging.G = 10L;
									}
									if (paging.G > 1000L)
									{
										paging.G = 1000L;
									}
									paging.F = paging.D / paging.G;
									if (paging.D % paging.G > 0L)
									{
										paging.F++;
									}
									// The page condition repeats the count-query choice, so both
									// queries select the same rows. With both filters it reuses
									// the same fragment as the count.
									if (firstFilter != "" && secondFilter != "")
									{
										condition = GE.A(10295);
									}
									else if (firstFilter != "")
									{
										condition = GE.A(10408);
									}
									else if (secondFilter != "")
									{
										condition = GE.A(10463);
									}
									// The type fragment follows the same rule as the count: the
									// standalone form when no text condition came first, the
									// joined form otherwise.
									if (typeFilter != "")
									{
										if (condition == "")
										{
											condition = condition + GE.A(9938);
										}
										else
										{
											condition = condition + GE.A(10104);
										}
									}
									if (page != E && page != F)
									{
										paging.E = page;
									}
									if (paging.E > paging.F)
									{
										paging.E = paging.F;
									}
									if (paging.E < 1L)
									{
										paging.E = 1L;
									}
									// Example: E = 2 and G = 50 give offset 50, so the second
									// block of fifty events is read.
									offset = (paging.E - 1L) * paging.G;
									command.CommandText = GE.A(10526) + condition + GE.A(10567);
									command.Parameters.AddWithValue(GE.A(8966), firstFilter);
									command.Parameters.AddWithValue(GE.A(9139), secondFilter);
									command.Parameters.AddWithValue(GE.A(10274), typeFilter);
									command.Parameters.AddWithValue(GE.A(9385), paging.G);
									command.Parameters.AddWithValue(GE.A(9402), offset);
									System.Data.SQLite.SQLiteDataReader listReader = command.ExecuteReader();
									try
									{
										// A fresh list is made here, so a page with no rows
										// returns an empty list rather than null or an earlier
										// error list.
										result = new System.Collections.ArrayList();
										if (listReader.HasRows)
										{
											if (page != E)
											{
												paging.bf = long.MaxValue;
											}
											paging.B = long.MinValue;
											while (listReader.Read())
											{
												HistoryDatabase.U entry = this.ReadEventEntry(listReader);
												if (entry.A > paging.B)
												{
													paging.B = entry.A;
												}
												if (entry.A < paging.bf)
												{
													paging.bf = entry.A;
												}
												if (page == aq)
												{
													result.Insert(0, entry);
												}
												else
												{
													result.Add(entry);
												}
											}
										}
									}
									finally
									{
										if (listReader != null)
										{
											listReader.Dispose();
										}
									}
								}
							}
							finally
							{
								if (command != null)
								{
									command.Dispose();
								}
							}
							transaction.Commit();
						}
						finally
						{
							if (transaction != null)
							{
								transaction.Dispose();
							}
						}
					}
					finally
					{
						if (connection != null)
						{
							connection.Dispose();
						}
					}
				}
				catch (System.Exception ex)
				{
					OC.NC error = new OC.NC();
					error.A = System.DateTime.Now;
					error.jx = OC.C;
					error.B = ex.Message;
					error.C = ex.ToString();
					result = new System.Collections.ArrayList();
					result.Add(error);
				}
				if (paging.F < 1L)
				{
					paging.F = 1L;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds ListView rows that hold three counts per group for the chosen grouping,
		/// optionally filtered, followed by a final totals row. One combined query is run without a
		/// transaction. Its three parts share a template but differ in their middle text and
		/// condition, and a fixed fourth part follows. Column 0 is the group key and columns 1 to 3
		/// are the counts. The method returns the rows, or one OC.NC entry on failure.
		/// </summary>
		public System.Collections.ArrayList A(string firstFilter, string secondFilter, HistoryDatabase.T grouping)
		{
			System.Collections.ArrayList result = null;

			// The culture from BO.A and the format info from AO.A are used only to turn group keys
			// into labels below.
			System.Globalization.CultureInfo cultureInfo = BO.A(GE.A(10686));
			System.Globalization.DateTimeFormatInfo dateTimeFormatInfo = AO.A();
			string receivedCondition = "";
			string sentCondition = "";
			string errorCondition = "";
			string groupColumn = GE.A(10697);
			long receivedTotal = 0L;
			long sentTotal = 0L;
			long errorTotal = 0L;
			lock (this.syncRoot)
			{
				try
				{
					// T.B has no case here, so it uses the default column, the same value the
					// variable already started with.
					switch (grouping)
					{
						case HistoryDatabase.T.A:
							groupColumn = GE.A(10706);
							break;
						case HistoryDatabase.T.C:
							groupColumn = GE.A(10711);
							break;
						case HistoryDatabase.T.D:
							groupColumn = GE.A(10720);
							break;
						case HistoryDatabase.T.E:
							groupColumn = GE.A(10733);
							break;
						case HistoryDatabase.T.F:
							groupColumn = GE.A(10738);
							break;
						default:
							groupColumn = GE.A(10697);
							break;
					}
					// firstFilter wins when both filters are set. In each branch the third
					// condition differs from the first two, which are equal. With both filters
					// empty, all three conditions stay empty.
					if (firstFilter != "")
					{
						receivedCondition = GE.A(10743);
						sentCondition = GE.A(10743);
						errorCondition = GE.A(10408);
					}
					else if (secondFilter != "")
					{
						receivedCondition = GE.A(10794);
						sentCondition = GE.A(10794);
						errorCondition = GE.A(10853);
					}
					string queryStart = GE.A(10934);
					string cmd_OnHistoryReceived = string.Concat(new string[] { GE.A(11118), groupColumn, GE.A(11348), receivedCondition, GE.A(11616) });
					string cmd_OnHistorySent = string.Concat(new string[] { GE.A(11118), groupColumn, GE.A(11655), sentCondition, GE.A(11616) });
					string cmd_OnHistoryError = string.Concat(new string[] { GE.A(11118), groupColumn, GE.A(11923), errorCondition, GE.A(11616) });
					string cmd_OnHistoryUnknown = GE.A(12095);
					System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
					try
					{
						this.OpenConnection(connection);
						System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
						try
						{
							// Nine pieces: the start, the first part, a separator, the second
							// part, the same separator, the third part, another separator, the
							// fixed fourth part, and the closing text.
							string[] parts = new string[9];
							parts[0] = queryStart;
							parts[1] = cmd_OnHistoryReceived;
							parts[2] = GE.A(12132);
							parts[3] = cmd_OnHistorySent;
							parts[4] = GE.A(12132);
							parts[5] = cmd_OnHistoryError;
							parts[6] = GE.A(12155);
							parts[7] = cmd_OnHistoryUnknown;
							parts[8] = GE.A(12158);
							command.CommandText = string.Concat(parts);
							// All three parameters are bound on every call, secondFilter both as
							// given and wrapped, whichever conditions were chosen above.
							command.Parameters.AddWithValue(GE.A(8966), firstFilter);
							command.Parameters.AddWithValue(GE.A(9139), secondFilter);
							command.Parameters.AddWithValue(GE.A(12205), GE.A(9730) + secondFilter + GE.A(9735));
							result = new System.Collections.ArrayList();
							System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
							try
							{
								if (reader.HasRows)
								{
									while (reader.Read())
									{
										// Column 0 must be a string key. Groupings B to F cut it
										// by position, so a key shorter than the slices used
										// throws, and the method then returns the error list.
										string label = (string)reader[0];
										System.DateTime date;
										switch (grouping)
										{
											// Month grouping: characters 0 to 3, passed through
											// TF.A, give the year and characters 4 and 5 give the
											// month, on day 1. The date is then printed with the
											// fixed pattern and the culture from BO.A.
											case HistoryDatabase.T.B:
												date = new System.DateTime(TF.A(label.Substring(0, 4)), TF.A(label.Substring(4, 2)), 1);
												label = date.ToString(GE.A(12238), cultureInfo);
												break;
											case HistoryDatabase.T.C:
												// The same two slices are placed into a format
												// string directly, without building a date.
												label = string.Format(GE.A(12257), label.Substring(0, 4), label.Substring(4, 2));
												break;
											case HistoryDatabase.T.D:
												// Day grouping: the slices 0 to 3, 4 to 5 and 6 to 7
												// become the year, month and day of the date that is
												// printed.
												date = new System.DateTime(TF.A(label.Substring(0, 4)), TF.A(label.Substring(4, 2)), TF.A(label.Substring(6, 2)));
												label = date.ToString(ZN.A(dateTimeFormatInfo), cultureInfo);
												break;
											case HistoryDatabase.T.E:
												// The week is set to start on Sunday before the
												// numeric key is used as an index into XN.A's array.
												dateTimeFormatInfo.FirstDayOfWeek = System.DayOfWeek.Sunday;
												label = XN.A(dateTimeFormatInfo)[TF.A(label)];
												break;
											case HistoryDatabase.T.F:
												// Hour grouping: the first two characters give the
												// hour on a fixed date. The label shows that time
												// and the time one hour later, both in VN.A's
												// pattern, joined by a fixed separator.
												date = new System.DateTime(2009, 1, 1, TF.A(label.Substring(0, 2)), 0, 0);
												label = date.ToString(VN.A(dateTimeFormatInfo));
												date = date.AddHours(1d);
												label = label + GE.A(12284) + date.ToString(VN.A(dateTimeFormatInfo));
												break;
										}
										System.Windows.Forms.ListViewItem listViewItem = new System.Windows.Forms.ListViewItem(label);
										listViewItem.SubItems.Add(reader[1].ToString());
										listViewItem.SubItems.Add(reader[2].ToString());
										listViewItem.SubItems.Add(reader[3].ToString());
										// Weekday and hour groups are inserted at the front, which
										// reverses the query order for those two groupings. The
										// other groupings keep the query order.
										if (grouping == HistoryDatabase.T.E || grouping == HistoryDatabase.T.F)
										{
											result.Insert(0, listViewItem);
										}
										else
										{
											result.Add(listViewItem);
										}
										// The counts must come back as 64-bit integers for these
										// casts. The running sums feed the totals row.
										receivedTotal += (long)reader[1];
										sentTotal += (long)reader[2];
										errorTotal += (long)reader[3];
									}
								}
								// The totals row is added even when no rows came back, in which
								// case all three of its counts are 0. Its label comes from ID.apq.
								System.Windows.Forms.ListViewItem totalItem = new System.Windows.Forms.ListViewItem(ID.apq(GE.A(12291)));
								totalItem.SubItems.Add(receivedTotal.ToString());
								totalItem.SubItems.Add(sentTotal.ToString());
								totalItem.SubItems.Add(errorTotal.ToString());
								result.Add(totalItem);
							}
							finally
							{
								if (reader != null)
								{
									reader.Dispose();
								}
							}
						}
						finally
						{
							if (command != null)
							{
								command.Dispose();
							}
						}
					}
					finally
					{
						if (connection != null)
						{
							connection.Dispose();
						}
					}
				}
				catch (System.Exception ex)
				{
					OC.NC error = new OC.NC();
					error.A = System.DateTime.Now;
					error.jx = OC.C;
					error.B = ex.Message;
					error.C = ex.ToString();
					result = new System.Collections.ArrayList();
					result.Add(error);
				}
			}
			return result;
		}

		/// <summary>
		/// Inserts each message and, when LimitHistory is set, runs the trim with
		/// MaxMessageHistory, all in one transaction. If anything changed, the message version row
		/// gets a fresh tick string, so the message pager reloads on its next -5 poll. A message
		/// whose insert reports zero rows becomes an OC.NC entry, and those entries are written
		/// through D(ArrayList) after this connection is closed. An exception skips the commit and
		/// is not caught here.
		/// </summary>
		public void A(System.Collections.ArrayList messages)
		{
			System.Collections.ArrayList errors = new System.Collections.ArrayList();
			long changes = 0L;
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						// With LimitHistory set and a limit of zero or less, nothing is inserted,
						// but the trim below still runs.
						if (!this.LimitHistory || this.MaxMessageHistory > 0)
						{
							int index = 0;
							while (index < messages.Count)
							{
								MessageQueue.X message = (MessageQueue.X)messages[index];
								command.CommandText = GE.A(12320);
								// Each row gets the current DateTime ticks as a decimal string
								// under this parameter name.
								command.Parameters.AddWithValue(GE.A(1295), System.DateTime.Now.Ticks.ToString());
								command.Parameters.AddWithValue(GE.A(13646), message.cg);
								command.Parameters.AddWithValue(GE.A(13671), message.B);
								command.Parameters.AddWithValue(GE.A(13692), message.C);
								command.Parameters.AddWithValue(GE.A(13717), message.D);
								command.Parameters.AddWithValue(GE.A(13742), message.ch);
								command.Parameters.AddWithValue(GE.A(13769), message.F);
								command.Parameters.AddWithValue(GE.A(13784), message.G);
								command.Parameters.AddWithValue(GE.A(8966), message.J);
								command.Parameters.AddWithValue(GE.A(13803), message.K);
								command.Parameters.AddWithValue(GE.A(9139), message.M);
								command.Parameters.AddWithValue(GE.A(13828), message.E);
								command.Parameters.AddWithValue(GE.A(13851), message.ck);
								command.Parameters.AddWithValue(GE.A(13870), message.O);
								command.Parameters.AddWithValue(GE.A(13891), message.T);
								command.Parameters.AddWithValue(GE.A(13916), message.U);
								command.Parameters.AddWithValue(GE.A(13941), message.cm);
								command.Parameters.AddWithValue(GE.A(13964), message.P);
								command.Parameters.AddWithValue(GE.A(13987), message.S);
								command.Parameters.AddWithValue(GE.A(14012), message.Q);
								command.Parameters.AddWithValue(GE.A(14033), message.R);
								command.Parameters.AddWithValue(GE.A(14054), message.W);
								command.Parameters.AddWithValue(GE.A(14077), message.Y);
								command.Parameters.AddWithValue(GE.A(14102), message.L);
								command.Parameters.AddWithValue(GE.A(14127), message.cu);
								int inserted = command.ExecuteNonQuery();
								// An insert that reports zero rows becomes an error entry naming
								// the message's O value, and the loop goes on with the next
								// message.
								if (inserted == 0)
								{
									OC.NC error = new OC.NC();
									error.jx = OC.C;
									error.F = GE.A(14158);
									error.B = GE.A(14193) + message.O + GE.A(14242);
									errors.Add(error);
								}
								// The insert counts and the trim count add up in changes, and only
								// a total above zero touches the version row.
								changes += inserted;
								index++;
							}
						}
						if (this.LimitHistory)
						{
							command.CommandText = GE.A(14333);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(14493), this.MaxMessageHistory);
							changes += command.ExecuteNonQuery();
						}
						// This is the same key the message pager reads, so its next poll sees the
						// new tick string and reloads.
						if (changes > 0L)
						{
							command.CommandText = GE.A(14516);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1056), GE.A(8382));
							command.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
							command.ExecuteNonQuery();
						}
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			// Runs after the commit and disposal, so the error rows go in on a separate connection
			// and transaction. A failure there cannot roll back the messages already committed.
			if (errors.Count > 0)
			{
				this.D(errors);
			}
		}

		/// <summary>
		/// Inserts each R record and then always updates the version row under the message key, all
		/// in one transaction, with no limit check and no trim. Even an empty list commits a new
		/// version tick, so the message pager reloads on its next poll.
		/// </summary>
		public void B(System.Collections.ArrayList records)
		{
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						command.CommandText = GE.A(14686);
						int index = 0;
						while (index < records.Count)
						{
							HistoryDatabase.R record = (HistoryDatabase.R)records[index];
							command.Parameters.AddWithValue(GE.A(1295), System.DateTime.Now.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(13870), record.A);
							command.Parameters.AddWithValue(GE.A(13941), record.bh);
							command.Parameters.AddWithValue(GE.A(13964), record.C);
							command.Parameters.AddWithValue(GE.A(13987), record.F);
							command.Parameters.AddWithValue(GE.A(14012), record.D);
							command.Parameters.AddWithValue(GE.A(14033), record.E);
							command.Parameters.AddWithValue(GE.A(14054), record.G);
							command.Parameters.AddWithValue(GE.A(15406), record.J);
							command.Parameters.AddWithValue(GE.A(15423), record.K);
							// Both MinValue and MaxValue count as unset and are stored as null,
							// which means R's default MaxValue is stored as null.
							if (record.bi != System.DateTime.MinValue && record.bi != System.DateTime.MaxValue)
							{
								command.Parameters.AddWithValue(GE.A(15454), record.bi);
							}
							else
							{
								command.Parameters.AddWithValue(GE.A(15454), null);
							}
							command.ExecuteNonQuery();
							index++;
						}
						command.CommandText = GE.A(14516);
						command.Parameters.AddWithValue(GE.A(1056), GE.A(8382));
						command.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
						command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// For each given message, looks up a stored row whose O value matches and pairs the two in
		/// an S. The result has exactly one entry per input, in input order, with S.A null when no
		/// row matched. Only the first row the lookup returns is used. The method runs in a
		/// transaction but changes nothing.
		/// </summary>
		public System.Collections.ArrayList ami(System.Collections.ArrayList messages)
		{
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						command.CommandText = GE.A(15479);
						foreach (object item in messages)
						{
							MessageQueue.X message = (MessageQueue.X)item;
							// Cleared for every message, because one command is reused for all the
							// lookups.
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(13870), message.O);
							System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
							try
							{
								if (reader.Read())
								{
									HistoryDatabase.S pair = new HistoryDatabase.S();
									pair.A = this.ReadMessageEntry(reader);
									pair.B = message;
									result.Add(pair);
								}
								else
								{
									HistoryDatabase.S pair = new HistoryDatabase.S();
									pair.A = null;
									pair.B = message;
									result.Add(pair);
								}
							}
							finally
							{
								if (reader != null)
								{
									reader.Dispose();
								}
							}
						}
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the current row onto a new MessageQueue.X by column name. Only the column read into
		/// cl may be null, and in that case cl gets DateTime.MaxValue. Every other column is cast
		/// directly, so it must hold a non-null value of the cast type, or an InvalidCastException
		/// follows.
		/// </summary>
		private MessageQueue.X ReadMessageEntry(System.Data.SQLite.SQLiteDataReader reader)
		{
			MessageQueue.X message = null;

			message = new MessageQueue.X();
			message.co = (long)reader[GE.A(7306)];
			message.cg = (string)reader[GE.A(15633)];
			message.B = (string)reader[GE.A(15656)];
			message.C = (string)reader[GE.A(15675)];
			message.E = (string)reader[GE.A(15698)];
			message.M = (string)reader[GE.A(15719)];
			message.J = (string)reader[GE.A(15742)];
			message.K = (string)reader[GE.A(15761)];
			message.ck = (System.DateTime)reader[GE.A(15784)];
			if (!reader.IsDBNull(reader.GetOrdinal(GE.A(15801))))
			{
				message.cl = (System.DateTime)reader[GE.A(15801)];
			}
			else
			{
				message.cl = System.DateTime.MaxValue;
			}
			message.O = (string)reader[GE.A(15824)];
			message.T = (string)reader[GE.A(15843)];
			message.U = (string)reader[GE.A(15866)];
			message.D = (string)reader[GE.A(15889)];
			message.ch = (long)reader[GE.A(15912)];
			message.F = (string)reader[GE.A(15937)];
			message.G = (string)reader[GE.A(15950)];
			message.cm = (long)reader[GE.A(15967)];
			message.P = (string)reader[GE.A(15988)];
			message.S = (string)reader[GE.A(16009)];
			message.Q = (string)reader[GE.A(16032)];
			message.R = (string)reader[GE.A(16051)];
			message.cp = (long)reader[GE.A(16070)];
			message.W = (string)reader[GE.A(1)];
			message.cs = (string)reader[GE.A(16091)];
			message.Y = (string)reader[GE.A(16106)];
			message.Z = (string)reader[GE.A(16129)];
			message.L = (string)reader[GE.A(16158)];
			message.cu = (long)reader[GE.A(16181)];
			return message;
		}

		/// <summary>
		/// Writes the whole table named by GE.A(16210) to fileName through ExportTable.
		/// </summary>
		public void A(string fileName)
		{
			this.ExportTable(fileName, GE.A(16210));
		}

		/// <summary>
		/// Traffic counterpart of A(ArrayList). It inserts each entry unless LimitHistory is set
		/// with MaxTrafficHistory of zero or less, trims when LimitHistory is set, and refreshes
		/// the traffic version row when anything changed, all in one transaction. Unlike the
		/// message insert, a zero-row insert is not reported anywhere.
		/// </summary>
		public void C(System.Collections.ArrayList entries)
		{
			long changes = 0L;

			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						if (!this.LimitHistory || this.MaxTrafficHistory > 0)
						{
							int index = 0;
							while (index < entries.Count)
							{
								MessageQueue.Y entry = (MessageQueue.Y)entries[index];
								command.CommandText = GE.A(16231);
								command.Parameters.AddWithValue(GE.A(1295), System.DateTime.Now.Ticks.ToString());
								command.Parameters.AddWithValue(GE.A(13646), entry.A);
								command.Parameters.AddWithValue(GE.A(13671), entry.B);
								command.Parameters.AddWithValue(GE.A(13692), entry.C);
								command.Parameters.AddWithValue(GE.A(13717), entry.D);
								command.Parameters.AddWithValue(GE.A(13870), entry.E);
								command.Parameters.AddWithValue(GE.A(13769), entry.F);
								command.Parameters.AddWithValue(GE.A(17313), entry.db);
								command.Parameters.AddWithValue(GE.A(17338), entry.dc);
								command.Parameters.AddWithValue(GE.A(17381), entry.dd);
								command.Parameters.AddWithValue(GE.A(17418), entry.G);
								command.Parameters.AddWithValue(GE.A(13828), entry.H);
								command.Parameters.AddWithValue(GE.A(8966), entry.I);
								command.Parameters.AddWithValue(GE.A(13803), entry.J);
								command.Parameters.AddWithValue(GE.A(9139), entry.K);
								command.Parameters.AddWithValue(GE.A(17429), entry.O);
								command.Parameters.AddWithValue(GE.A(13851), entry.df);
								command.Parameters.AddWithValue(GE.A(15454), entry.dg);
								command.Parameters.AddWithValue(GE.A(17458), entry.N);
								// Every insert count is added to changes, and there is no per-row
								// error handling.
								changes += command.ExecuteNonQuery();
								index++;
							}
						}
						if (this.LimitHistory)
						{
							command.CommandText = GE.A(17475);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(14493), this.MaxTrafficHistory);
							changes += command.ExecuteNonQuery();
						}
						if (changes > 0L)
						{
							command.CommandText = GE.A(14516);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1056), GE.A(9417));
							command.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
							command.ExecuteNonQuery();
						}
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Reads every traffic row selected by a query bound with id and the optional filters, with
		/// no paging, lock or transaction. firstFilter is bound as given, and secondFilter is
		/// wrapped in the same two strings the traffic pager uses. The query text ends with the
		/// same suffix that ExportTable appends.
		/// </summary>
		public System.Collections.ArrayList A(long id, string firstFilter, string secondFilter)
		{
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
				try
				{
					command.CommandText = GE.A(17631);
					command.Parameters.AddWithValue(GE.A(17716), id);
					// Each non-empty filter appends its own fragment and parameter, and an empty
					// one leaves the text as it is.
					if (firstFilter != "")
					{
						command.CommandText = command.CommandText + GE.A(17735);
						command.Parameters.AddWithValue(GE.A(8966), firstFilter);
					}
					if (secondFilter != "")
					{
						command.CommandText = command.CommandText + GE.A(17786);
						command.Parameters.AddWithValue(GE.A(9139), GE.A(9730) + secondFilter + GE.A(9735));
					}
					command.CommandText = command.CommandText + GE.A(17859);
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							MessageQueue.Y item = this.ReadTrafficEntry(reader);
							result.Add(item);
						}
					}
					finally
					{
						if (reader != null)
						{
							reader.Dispose();
						}
					}
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the current row onto a new MessageQueue.Y by column name. No column is checked for
		/// null, so each one, including the two date columns, must hold a value of the cast type.
		/// </summary>
		private MessageQueue.Y ReadTrafficEntry(System.Data.SQLite.SQLiteDataReader reader)
		{
			MessageQueue.Y entry = null;
			entry = new MessageQueue.Y();
			entry.di = (long)reader[GE.A(7306)];
			entry.A = (string)reader[GE.A(15633)];
			entry.B = (string)reader[GE.A(15656)];
			entry.C = (string)reader[GE.A(15675)];
			entry.D = (string)reader[GE.A(15889)];
			entry.E = (string)reader[GE.A(15824)];
			entry.F = (string)reader[GE.A(15937)];
			entry.db = (long)reader[GE.A(17894)];
			entry.dc = (long)reader[GE.A(17917)];
			entry.dd = (long)reader[GE.A(17958)];
			entry.G = (string)reader[GE.A(7181)];
			entry.H = (string)reader[GE.A(17993)];
			entry.I = (string)reader[GE.A(15742)];
			entry.J = (string)reader[GE.A(15761)];
			entry.K = (string)reader[GE.A(15719)];
			entry.O = (string)reader[GE.A(18014)];
			entry.df = (System.DateTime)reader[GE.A(15784)];
			entry.dg = (System.DateTime)reader[GE.A(15801)];
			entry.N = (string)reader[GE.A(18041)];
			return entry;
		}

		/// <summary>
		/// Writes the whole table named by GE.A(18056) to fileName through ExportTable.
		/// </summary>
		public void B(string fileName)
		{
			this.ExportTable(fileName, GE.A(18056));
		}

		/// <summary>
		/// Inserts each OC.NC entry, trims when LimitHistory is set, and refreshes the event
		/// version row when anything changed, all in one transaction. A null or empty list returns
		/// at once without opening the database, so no trim runs in that case.
		/// </summary>
		public void D(System.Collections.ArrayList events)
		{
			long changes = 0L;
			if (events != null)
			{
				if (events.Count > 0)
				{
					System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
					try
					{
						this.OpenConnection(connection);
						System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
						try
						{
							System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
							try
							{
								if (!this.LimitHistory || this.MaxEventHistory > 0)
								{
									command.CommandText = GE.A(18075);
									foreach (object item in events)
									{
										OC.NC error = (OC.NC)item;
										// Cleared for each entry, because the same command text
										// and object are reused for the whole batch.
										command.Parameters.Clear();
										command.Parameters.AddWithValue(GE.A(1295), System.DateTime.Now.Ticks.ToString());
										// The NC fields A to F and jx each map to their own
										// parameter. jx goes under the same parameter name the
										// event pager and the event lookup use for their type
										// filter.
										command.Parameters.AddWithValue(GE.A(18535), error.A);
										command.Parameters.AddWithValue(GE.A(10274), error.jx);
										command.Parameters.AddWithValue(GE.A(18566), error.B);
										command.Parameters.AddWithValue(GE.A(18593), error.C);
										command.Parameters.AddWithValue(GE.A(9139), error.D);
										command.Parameters.AddWithValue(GE.A(8966), error.E);
										command.Parameters.AddWithValue(GE.A(18616), error.F);
										changes += command.ExecuteNonQuery();
									}
								}
								if (this.LimitHistory)
								{
									command.CommandText = GE.A(18631);
									command.Parameters.Clear();
									command.Parameters.AddWithValue(GE.A(14493), this.MaxEventHistory);
									changes += command.ExecuteNonQuery();
								}
								if (changes > 0L)
								{
									command.CommandText = GE.A(14516);
									command.Parameters.Clear();
									command.Parameters.AddWithValue(GE.A(1056), GE.A(9850));
									command.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
									command.ExecuteNonQuery();
								}
							}
							finally
							{
								if (command != null)
								{
									command.Dispose();
								}
							}
							transaction.Commit();
						}
						finally
						{
							if (transaction != null)
							{
								transaction.Dispose();
							}
						}
					}
					finally
					{
						if (connection != null)
						{
							connection.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the GE.A(7306) column from the last row the query yields, or -1 when it yields
		/// none. It runs with no lock or transaction.
		/// </summary>
		public long amd()
		{
			long result = -1L;
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
				try
				{
					command.CommandText = GE.A(18775);
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							result = (long)reader[GE.A(7306)];
						}
					}
					finally
					{
						if (reader != null)
						{
							reader.Dispose();
						}
					}
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Event counterpart of the traffic lookup. It builds the query from a fixed start, the
		/// fragment of each non-empty filter and the fixed suffix, binds id last, and returns every
		/// row read by ReadEventEntry. secondFilter is bound as given here, not wrapped.
		/// </summary>
		public System.Collections.ArrayList A(long id, string firstFilter, string secondFilter, string typeFilter)
		{
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
				try
				{
					command.CommandText = GE.A(18866);
					if (firstFilter != "")
					{
						command.CommandText = command.CommandText + GE.A(17735);
						command.Parameters.AddWithValue(GE.A(8966), firstFilter);
					}
					if (secondFilter != "")
					{
						command.CommandText = command.CommandText + GE.A(18941);
						command.Parameters.AddWithValue(GE.A(9139), secondFilter);
					}
					// typeFilter always uses the joined fragment, the same one the event pager
					// uses after another condition.
					if (typeFilter != "")
					{
						command.CommandText = command.CommandText + GE.A(10104);
						command.Parameters.AddWithValue(GE.A(10274), typeFilter);
					}
					command.CommandText = command.CommandText + GE.A(17859);
					command.Parameters.AddWithValue(GE.A(19000), id);
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							result.Add(this.ReadEventEntry(reader));
						}
					}
					finally
					{
						if (reader != null)
						{
							reader.Dispose();
						}
					}
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the current row onto a new U. The type column is read as a 64-bit integer and kept
		/// in E as its decimal string. No column is checked for null.
		/// </summary>
		private HistoryDatabase.U ReadEventEntry(System.Data.SQLite.SQLiteDataReader reader)
		{
			HistoryDatabase.U entry = null;

			entry = new HistoryDatabase.U();
			entry.A = (long)reader[GE.A(7306)];
			entry.bj = (System.DateTime)reader[GE.A(19015)];
			long type = (long)reader[GE.A(19044)];
			entry.E = type.ToString();
			entry.bk = (string)reader[GE.A(19063)];
			entry.B = (string)reader[GE.A(19088)];
			entry.C = (string)reader[GE.A(15742)];
			entry.D = (string)reader[GE.A(15719)];
			entry.F = (string)reader[GE.A(19109)];
			return entry;
		}

		/// <summary>
		/// Event entry as read by ReadEventEntry. A stays -1 until it is loaded, bj defaults to the
		/// time the object was made, and E defaults to a fixed string.
		/// </summary>
		public class U
		{
			public U()
			{
			}

			public long A = -1L;

			public System.DateTime bj = System.DateTime.Now;

			public string bk = "";

			public string B = "";

			public string C = "";

			public string D = "";

			public string E = GE.A(25098);

			public string F = "";
		}

		/// <summary>
		/// Builds one statement as fixed text around value and runs it on its own connection,
		/// outside any transaction or lock.
		/// </summary>
		public void C(string value)
		{
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
				try
				{
					command.CommandText = GE.A(19122) + value + GE.A(12155);
					command.ExecuteNonQuery();
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes the whole table named by GE.A(19187) to fileName through ExportTable.
		/// </summary>
		public void D(string fileName)
		{
			this.ExportTable(fileName, GE.A(19187));
		}

		/// <summary>
		/// Opens the connection and runs one fixed statement on it before any other work. Every
		/// method in the class opens its connection through here, so that statement applies to each
		/// connection used.
		/// </summary>
		private void OpenConnection(System.Data.SQLite.SQLiteConnection connection)
		{
			connection.Open();
			using (System.Data.SQLite.SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = GE.A(19200);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Sets up the schema in one transaction, running statements in a fixed order. Statements
		/// inside empty catch blocks may fail without stopping the setup, but the others must
		/// succeed. A failure in a required statement throws out of the constructor, and the
		/// transaction is not committed. Last, it reads the version row for one key and inserts it
		/// with the current ticks when no value was found.
		/// </summary>
		private void CreateTables()
		{
			string version = "";
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);

				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						command.CommandText = GE.A(19261);
						command.ExecuteNonQuery();
						try
						{
							command.CommandText = GE.A(20049);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(20164);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(20291);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						command.CommandText = GE.A(20423);
						command.ExecuteNonQuery();
						command.CommandText = GE.A(20573);
						command.ExecuteNonQuery();
						try
						{
							command.CommandText = GE.A(21433);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(21556);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(21681);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(21798);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(21923);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(22055);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(22195);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						try
						{
							command.CommandText = GE.A(22320);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						command.CommandText = GE.A(22445);
						command.ExecuteNonQuery();
						command.CommandText = GE.A(22583);
						command.ExecuteNonQuery();
						command.CommandText = GE.A(22743);
						command.ExecuteNonQuery();
						command.CommandText = GE.A(22877);
						command.ExecuteNonQuery();
						try
						{
							command.CommandText = GE.A(23291);
							command.ExecuteNonQuery();
						}
						catch
						{
						}
						command.CommandText = GE.A(23398);
						command.ExecuteNonQuery();
						command.CommandText = GE.A(23550);
						command.ExecuteNonQuery();
						command.CommandText = GE.A(23716);
						// The key is bound for the select and bound again after a Clear for the
						// insert, because one command serves both.
						command.Parameters.AddWithValue(GE.A(23833), GE.A(1985));
						System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
						try
						{
							if (reader.Read())
							{
								version = (string)reader[GE.A(8423)];
							}
						}
						finally
						{
							if (reader != null)
							{
								reader.Dispose();
							}
						}
						// version stays empty when no row was read, and then the row is inserted
						// with the current ticks as a string. A stored non-empty value is never
						// overwritten here.
						if (version == "")
						{
							command.CommandText = GE.A(23842);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(23833), GE.A(1985));
							command.Parameters.AddWithValue(GE.A(23986), System.DateTime.Now.Ticks.ToString());
							command.ExecuteNonQuery();
						}
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Removes rows older than before from one table, under syncRoot and inside one
		/// transaction, and returns the delete count. With a non-empty archiveFolder, the rows that
		/// a select bound with the same before value returns are first written to an XML file in
		/// that folder. The file name is built from the current time plus a fixed suffix, and the
		/// file is created only when at least one row came back. If writing the file throws, the
		/// delete never runs and nothing is committed.
		/// </summary>
		public long A(System.DateTime before, string archiveFolder)
		{
			long deleted = 0L;

			lock (this.syncRoot)
			{
				System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
				try
				{
					this.OpenConnection(connection);
					System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
					try
					{
						System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
						try
						{
							if (archiveFolder != "")
							{
								command.CommandText = GE.A(23999);
								command.Parameters.AddWithValue(GE.A(24102), before);
								System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
								try
								{
									if (reader.HasRows)
									{
										string fileName = System.IO.Path.Combine(archiveFolder, System.DateTime.Now.ToString(GE.A(24125)) + GE.A(24156));
										// A null encoding makes XmlTextWriter write UTF-8.
										System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(fileName, null);
										try
										{
											xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
											KI.A(xmlTextWriter, GE.A(2054), GE.A(2061));
											xmlTextWriter.WriteStartElement(GE.A(24181));
											while (reader.Read())
											{
												xmlTextWriter.WriteStartElement(GE.A(24196));
												int i = 0;
												// Each non-null column becomes a child element named
												// after the column. Only three declared type names
												// are written, so nulls and values of any other
												// declared type are left out of the archive.
												while (i < reader.FieldCount)
												{
													if (!reader.IsDBNull(i))
													{
														if (reader.GetDataTypeName(i) == GE.A(24223))
														{
															xmlTextWriter.WriteElementString(reader.GetName(i), reader.GetString(i));
														}
														else if (reader.GetDataTypeName(i) == GE.A(24232))
														{
															xmlTextWriter.WriteElementString(reader.GetName(i), reader.GetInt64(i).ToString());
														}
														else if (reader.GetDataTypeName(i) == GE.A(24247))
														{
															System.DateTime value = reader.GetDateTime(i);
															// Dates use a fixed pattern here, so the archive
															// does not depend on the current culture.
															xmlTextWriter.WriteElementString(reader.GetName(i), value.ToString(GE.A(24264)));
														}
													}
													i++;
												}
												xmlTextWriter.WriteEndElement();
											}
											xmlTextWriter.WriteEndElement();
										}
										finally
										{
											if (xmlTextWriter != null)
											{
												xmlTextWriter.Dispose();
											}
										}
									}
								}
								finally
								{
									if (reader != null)
									{
										reader.Dispose();
									}
								}
							}
							// The delete runs whether or not an archive was written, with the same
							// before value bound again after the Clear.
							command.CommandText = GE.A(24293);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(24102), before);
							deleted += command.ExecuteNonQuery();
						}
						finally
						{
							if (command != null)
							{
								command.Dispose();
							}
						}
						transaction.Commit();
					}
					finally
					{
						if (transaction != null)
						{
							transaction.Dispose();
						}
					}
				}
				finally
				{
					if (connection != null)
					{
						connection.Dispose();
					}
				}
			}
			return deleted;
		}

		/// <summary>
		/// Same archive-then-delete sequence as A(DateTime, string), but for another table, with
		/// its own select, delete, file suffix and root element.
		/// </summary>
		public long B(System.DateTime before, string archiveFolder)
		{
			long deleted = 0L;

			lock (this.syncRoot)
			{
				System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
				try
				{
					this.OpenConnection(connection);
					System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
					try
					{
						System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
						try
						{
							if (archiveFolder != "")
							{
								command.CommandText = GE.A(24392);
								command.Parameters.AddWithValue(GE.A(24102), before);
								System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
								try
								{
									if (reader.HasRows)
									{
										string fileName = System.IO.Path.Combine(archiveFolder, System.DateTime.Now.ToString(GE.A(24125)) + GE.A(24499));
										System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(fileName, null);
										try
										{
											xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
											KI.A(xmlTextWriter, GE.A(2054), GE.A(2061));
											xmlTextWriter.WriteStartElement(GE.A(24530));
											while (reader.Read())
											{
												xmlTextWriter.WriteStartElement(GE.A(24196));
												int i = 0;
												while (i < reader.FieldCount)
												{
													if (!reader.IsDBNull(i))
													{
														if (reader.GetDataTypeName(i) == GE.A(24223))
														{
															xmlTextWriter.WriteElementString(reader.GetName(i), reader.GetString(i));
														}
														else if (reader.GetDataTypeName(i) == GE.A(24232))
														{
															xmlTextWriter.WriteElementString(reader.GetName(i), reader.GetInt64(i).ToString());
														}
														else if (reader.GetDataTypeName(i) == GE.A(24247))
														{
															System.DateTime value = reader.GetDateTime(i);
															xmlTextWriter.WriteElementString(reader.GetName(i), value.ToString(GE.A(24264)));
														}
													}
													i++;
												}
												xmlTextWriter.WriteEndElement();
											}
											xmlTextWriter.WriteEndElement();
										}
										finally
										{
											if (xmlTextWriter != null)
											{
												xmlTextWriter.Dispose();
											}
										}
									}
								}
								finally
								{
									if (reader != null)
									{
										reader.Dispose();
									}
								}
							}
							command.CommandText = GE.A(24551);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(24102), before);
							deleted += command.ExecuteNonQuery();
						}
						finally
						{
							if (command != null)
							{
								command.Dispose();
							}
						}
						transaction.Commit();
					}
					finally
					{
						if (transaction != null)
						{
							transaction.Dispose();
						}
					}
				}
				finally
				{
					if (connection != null)
					{
						connection.Dispose();
					}
				}
			}
			return deleted;
		}

		/// <summary>
		/// Same archive-then-delete sequence again, with its own select, delete and file suffix,
		/// and a row element name that differs from the other two purges.
		/// </summary>
		public long C(System.DateTime before, string archiveFolder)
		{
			long deleted = 0L;

			lock (this.syncRoot)
			{
				System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
				try
				{
					this.OpenConnection(connection);
					System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
					try
					{
						System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
						try
						{
							if (archiveFolder != "")
							{
								command.CommandText = GE.A(24654);
								command.Parameters.AddWithValue(GE.A(24102), before);
								System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
								try
								{
									if (reader.HasRows)
									{
										string fileName = System.IO.Path.Combine(archiveFolder, System.DateTime.Now.ToString(GE.A(24125)) + GE.A(24761));
										System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(fileName, null);
										try
										{
											xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
											KI.A(xmlTextWriter, GE.A(2054), GE.A(2061));
											xmlTextWriter.WriteStartElement(GE.A(24530));
											while (reader.Read())
											{
												xmlTextWriter.WriteStartElement(GE.A(24788));
												int i = 0;
												while (i < reader.FieldCount)
												{
													if (!reader.IsDBNull(i))
													{
														if (reader.GetDataTypeName(i) == GE.A(24223))
														{
															xmlTextWriter.WriteElementString(reader.GetName(i), reader.GetString(i));
														}
														else if (reader.GetDataTypeName(i) == GE.A(24232))
														{
															xmlTextWriter.WriteElementString(reader.GetName(i), reader.GetInt64(i).ToString());
														}
														else if (reader.GetDataTypeName(i) == GE.A(24247))
														{
															System.DateTime value = reader.GetDateTime(i);
															xmlTextWriter.WriteElementString(reader.GetName(i), value.ToString(GE.A(24264)));
														}
													}
													i++;
												}
												xmlTextWriter.WriteEndElement();
											}
											xmlTextWriter.WriteEndElement();
										}
										finally
										{
											if (xmlTextWriter != null)
											{
												xmlTextWriter.Dispose();
											}
										}
									}
								}
								finally
								{
									if (reader != null)
									{
										reader.Dispose();
									}
								}
							}
							command.CommandText = GE.A(24811);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(24102), before);
							deleted += command.ExecuteNonQuery();
						}
						finally
						{
							if (command != null)
							{
								command.Dispose();
							}
						}
						transaction.Commit();
					}
					finally
					{
						if (transaction != null)
						{
							transaction.Dispose();
						}
					}
				}
				finally
				{
					if (connection != null)
					{
						connection.Dispose();
					}
				}
			}
			return deleted;
		}

		/// <summary>
		/// Runs one statement in a committed transaction. Then, on the same connection and outside
		/// any transaction, it runs the statement amg runs and updates the version row under the
		/// key the event pager reads. The returned value is the count from the second statement,
		/// because that count overwrites the first.
		/// </summary>
		public long amf()
		{
			long result = 0L;

			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						command.CommandText = GE.A(24914);
						result = command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
				// These run after the commit, so they take effect even if they fail partway, and
				// the first statement's change has already been committed.
				System.Data.SQLite.SQLiteCommand command2 = connection.CreateCommand();
				try
				{
					command2.CommandText = GE.A(1972);
					// This overwrites result, so the method returns this statement's count and not
					// the first statement's.
					result = command2.ExecuteNonQuery();
					command2.CommandText = GE.A(14516);
					command2.Parameters.Clear();
					command2.Parameters.AddWithValue(GE.A(1056), GE.A(9850));
					command2.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
					command2.ExecuteNonQuery();
				}
				finally
				{
					if (command2 != null)
					{
						command2.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Same sequence as amf, but the version row updated afterwards is the one under the
		/// message key, which the message pager polls.
		/// </summary>
		public long amh()
		{
			long result = 0L;

			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						command.CommandText = GE.A(24951);
						result = command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
				System.Data.SQLite.SQLiteCommand command2 = connection.CreateCommand();
				try
				{
					command2.CommandText = GE.A(1972);
					// Overwrites the count from the committed statement, as in amf.
					result = command2.ExecuteNonQuery();
					command2.CommandText = GE.A(14516);
					command2.Parameters.Clear();
					command2.Parameters.AddWithValue(GE.A(1056), GE.A(8382));
					command2.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
					command2.ExecuteNonQuery();
				}
				finally
				{
					if (command2 != null)
					{
						command2.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Same sequence as amf, but the version row updated afterwards is the one under the
		/// traffic key, which the traffic pager polls.
		/// </summary>
		public long D()
		{
			long result = 0L;

			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						command.CommandText = GE.A(24996);
						result = command.ExecuteNonQuery();
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
					transaction.Commit();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
				System.Data.SQLite.SQLiteCommand command2 = connection.CreateCommand();
				try
				{
					command2.CommandText = GE.A(1972);
					// Overwrites the count from the committed statement, as in amf.
					result = command2.ExecuteNonQuery();
					command2.CommandText = GE.A(14516);
					command2.Parameters.Clear();
					command2.Parameters.AddWithValue(GE.A(1056), GE.A(9417));
					command2.Parameters.AddWithValue(GE.A(1318), System.DateTime.Now.Ticks.ToString());
					command2.ExecuteNonQuery();
				}
				finally
				{
					if (command2 != null)
					{
						command2.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Runs the single fixed statement GE.A(1972) on its own connection, outside any
		/// transaction. The constructor calls it after creating the tables, and amf, amh and D()
		/// run the same text after their commit.
		/// </summary>
		public void amg()
		{
			System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
			try
			{
				this.OpenConnection(connection);
				System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
				try
				{
					command.CommandText = GE.A(1972);
					command.ExecuteNonQuery();
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
			finally
			{
				if (connection != null)
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes a whole table to fileName as delimited text in UTF-8 with a byte order mark,
		/// replacing any existing file. The first line holds the column names, and each following
		/// line holds one row. Every field is wrapped on both sides in the same fixed string, with
		/// occurrences of that string inside it replaced. Nulls and values of unhandled types leave
		/// an empty position, but the separator still follows, so the columns stay aligned.
		/// </summary>
		private void ExportTable(string fileName, string tableName)
		{
			System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileName, false, new System.Text.UTF8Encoding(true));
			try
			{
				System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(this.connectionString);
				try
				{
					this.OpenConnection(connection);
					System.Data.SQLite.SQLiteCommand command = connection.CreateCommand();
					try
					{
						// tableName is placed directly in the query text, followed by the same
						// fixed suffix the lookup methods append.
						command.CommandText = GE.A(25039) + tableName + GE.A(17859);
						System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
						try
						{
							int i = 0;
							while (i < reader.FieldCount)
							{
								streamWriter.Write(GE.A(6165) + reader.GetName(i).Replace(GE.A(6165), GE.A(25068)) + GE.A(6165));
								// No separator is written after the last column, and each line
								// ends with a fixed line string.
								if (i < reader.FieldCount - 1)
								{
									streamWriter.Write(GE.A(25073));
								}
								i++;
							}
							streamWriter.Write(GE.A(5430));
							while (reader.Read())
							{
								i = 0;
								while (i < reader.FieldCount)
								{
									if (!reader.IsDBNull(i))
									{
										if (reader.GetDataTypeName(i) == GE.A(24223))
										{
											streamWriter.Write(GE.A(6165) + reader.GetString(i).Replace(GE.A(6165), GE.A(25068)) + GE.A(6165));
										}
										else if (reader.GetDataTypeName(i) == GE.A(24232))
										{
											long number = reader.GetInt64(i);
											// Integers and dates use a different replacement
											// string from the one used for text values.
											streamWriter.Write(GE.A(6165) + number.ToString().Replace(GE.A(6165), GE.A(25076)) + GE.A(6165));
										}
										else if (reader.GetDataTypeName(i) == GE.A(24247))
										{
											System.DateTime value = reader.GetDateTime(i);
											// Dates are written with DateTime.ToString() in the
											// current culture, unlike the fixed pattern used by
											// the XML archives.
											streamWriter.Write(GE.A(6165) + value.ToString().Replace(GE.A(6165), GE.A(25076)) + GE.A(6165));
										}
									}
									if (i < reader.FieldCount - 1)
									{
										streamWriter.Write(GE.A(25073));
									}
									i++;
								}
								streamWriter.Write(GE.A(5430));
							}
						}
						finally
						{
							if (reader != null)
							{
								reader.Dispose();
							}
						}
					}
					finally
					{
						if (command != null)
						{
							command.Dispose();
						}
					}
				}
				finally
				{
					if (connection != null)
					{
						connection.Dispose();
					}
				}
			}
			finally
			{
				if (streamWriter != null)
				{
					streamWriter.Dispose();
				}
			}
		}
	}
}
