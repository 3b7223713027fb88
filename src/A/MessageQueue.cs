using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace A
{
	/// <summary>
	/// Message queue stored in a SQLite database.
	/// </summary>
	public class MessageQueue
	{
		private SQLiteConnection connection;
		private string dataPath;
		private OC logger;
		private bool hasQueueItems = true;
		private Dictionary<string,bool> accountHasItems = new Dictionary<string,bool>();
		private bool hasNewParts = true;
		private bool hasStoredParts = true;
		private bool hasRetryItems = true;
		private Dictionary<string,bool> accountHasRetryItems = new Dictionary<string,bool>();
		private bool hasScheduledItems = true;
		private long queueSize = -1;
		private Dictionary<string,long> accountQueueSizes = new Dictionary<string,long>();
		private Hashtable idleDestinations = new Hashtable();

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="dataPath">Directory where to store queue.</param>
		/// <param name="logger">Error log.</param>
		public MessageQueue(string dataPath,OC logger)
		{
			this.dataPath = dataPath;
			this.logger = logger;
		}

		#endregion

		public static readonly int bl = 100;
		public static readonly int bm = 101;
		public static readonly int bn = 200;
		public static readonly int bo = 201;
		public static readonly int bp = 300;
		public static readonly int bq = 301;

		#region method Enqueue

		/// <summary>
		/// Enqueues new messages into queue.
		/// </summary>
		public void Enqueue(ArrayList items)
		{
			int count = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(25101);
						for(int i=0;i<items.Count;i++){
							MessageQueue.X item = (MessageQueue.X)items[i];
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
							command.Parameters.AddWithValue(GE.A(13633),item.cg);
							command.Parameters.AddWithValue(GE.A(13658),item.B);
							command.Parameters.AddWithValue(GE.A(13679),item.C);
							command.Parameters.AddWithValue(GE.A(13729),item.ch);
							command.Parameters.AddWithValue(GE.A(13704),item.D);
							command.Parameters.AddWithValue(GE.A(13815),item.E);
							command.Parameters.AddWithValue(GE.A(13756),item.F);
							command.Parameters.AddWithValue(GE.A(13771),item.G);
							command.Parameters.AddWithValue(GE.A(9126),item.M);
							command.Parameters.AddWithValue(GE.A(26973),item.N);
							command.Parameters.AddWithValue(GE.A(8953),item.J);
							command.Parameters.AddWithValue(GE.A(13790),item.K);
							command.Parameters.AddWithValue(GE.A(13838),item.ck.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(27002),item.H);
							command.Parameters.AddWithValue(GE.A(27041),item.I);
							command.Parameters.AddWithValue(GE.A(13857),item.O);
							command.Parameters.AddWithValue(GE.A(13928),item.cm);
							command.Parameters.AddWithValue(GE.A(13951),item.P);
							command.Parameters.AddWithValue(GE.A(13974),item.S);
							command.Parameters.AddWithValue(GE.A(13999),item.Q);
							command.Parameters.AddWithValue(GE.A(14020),item.R);
							command.Parameters.AddWithValue(GE.A(13878),item.T);
							command.Parameters.AddWithValue(GE.A(27078),item.V);
							command.Parameters.AddWithValue(GE.A(13903),item.U);
							command.Parameters.AddWithValue(GE.A(27119),item.cr);
							command.Parameters.AddWithValue(GE.A(14041),item.W);
							command.Parameters.AddWithValue(GE.A(27138),item.ct.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(17445),item.Y);
							command.Parameters.AddWithValue(GE.A(14114),item.cu);
							command.Parameters.AddWithValue(GE.A(14089),item.L);
							command.Parameters.AddWithValue(GE.A(27159),item.cv);
							command.Parameters.AddWithValue(GE.A(27200),item.cw);
							count += command.ExecuteNonQuery();
							if(count > 0){
								IncreaseAccountQueueSize(item.M,1);
							}

							// Destinations that get a message are no longer idle
							string usedDestinations = "";
							string routes = item.H;
							if(routes == ""){
								routes = item.I;
							}
							foreach(string destination in idleDestinations.Keys){
								if(routes.Contains(GE.A(649) + destination + GE.A(649))){
									usedDestinations = usedDestinations + GE.A(25073) + destination;
								}
							}
							if(usedDestinations != ""){
								foreach(string destination in usedDestinations.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries)){
									idleDestinations.Remove(destination);
								}
							}
						}
					}
					transaction.Commit();
					queueSize += count;
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		#endregion

		#region method InsertRetry

		public void InsertRetry(ArrayList items)
		{
			hasQueueItems = true;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(27284);
						for(int i=0;i<items.Count;i++){
							MessageQueue.X item = (MessageQueue.X)items[i];
							SetAccountHasItems(item.M,true);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
							command.Parameters.AddWithValue(GE.A(13633),item.cg);
							command.Parameters.AddWithValue(GE.A(13658),item.B);
							command.Parameters.AddWithValue(GE.A(13679),item.C);
							command.Parameters.AddWithValue(GE.A(13729),item.ch);
							command.Parameters.AddWithValue(GE.A(13704),item.D);
							command.Parameters.AddWithValue(GE.A(13815),item.E);
							command.Parameters.AddWithValue(GE.A(13756),item.F);
							command.Parameters.AddWithValue(GE.A(13771),item.G);
							command.Parameters.AddWithValue(GE.A(9126),item.M);
							command.Parameters.AddWithValue(GE.A(26973),item.N);
							command.Parameters.AddWithValue(GE.A(8953),item.J);
							command.Parameters.AddWithValue(GE.A(13790),item.K);
							command.Parameters.AddWithValue(GE.A(13838),item.ck.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(27002),"");
							command.Parameters.AddWithValue(GE.A(27041),"");
							command.Parameters.AddWithValue(GE.A(13857),item.O);
							command.Parameters.AddWithValue(GE.A(13928),item.cm);
							command.Parameters.AddWithValue(GE.A(13951),item.P);
							command.Parameters.AddWithValue(GE.A(13974),item.S);
							command.Parameters.AddWithValue(GE.A(13999),item.Q);
							command.Parameters.AddWithValue(GE.A(14020),item.R);
							command.Parameters.AddWithValue(GE.A(13878),item.T);
							command.Parameters.AddWithValue(GE.A(27078),item.V);
							command.Parameters.AddWithValue(GE.A(13903),item.U);
							command.Parameters.AddWithValue(GE.A(14041),item.W);
							command.Parameters.AddWithValue(GE.A(17445),item.Z);
							command.Parameters.AddWithValue(GE.A(14114),item.cu);
							command.Parameters.AddWithValue(GE.A(14089),item.L);
							command.Parameters.AddWithValue(GE.A(27159),item.cv);
							command.Parameters.AddWithValue(GE.A(27200),item.cw);
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		#endregion

		#region method Update

		/// <summary>
		/// Updates queue items.
		/// </summary>
		public void Update(ArrayList items)
		{
			long count = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(29080);
						for(int i=0;i<items.Count;i++){
							MessageQueue.X item = (MessageQueue.X)items[i];
							string routes = "";
							for(int n=0;n<item.ci.Count;n++){
								if(routes != ""){
									routes = routes + GE.A(25073);
								}
								routes = string.Concat(new object[]{routes,GE.A(649),((MessageQueue.W)item.ci[n]).A,GE.A(30406),((MessageQueue.W)item.ci[n]).cf});
							}
							string backupRoutes = "";
							for(int n=0;n<item.cj.Count;n++){
								if(backupRoutes != ""){
									backupRoutes = backupRoutes + GE.A(25073);
								}
								backupRoutes = string.Concat(new object[]{backupRoutes,GE.A(649),((MessageQueue.W)item.cj[n]).A,GE.A(30406),((MessageQueue.W)item.cj[n]).cf});
							}
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
							command.Parameters.AddWithValue(GE.A(13658),item.B);
							command.Parameters.AddWithValue(GE.A(13633),item.cg);
							command.Parameters.AddWithValue(GE.A(13679),item.C);
							command.Parameters.AddWithValue(GE.A(13704),item.D);
							command.Parameters.AddWithValue(GE.A(13729),item.ch);
							command.Parameters.AddWithValue(GE.A(17703),item.co);
							command.Parameters.AddWithValue(GE.A(8953),item.J);
							command.Parameters.AddWithValue(GE.A(13790),item.K);
							command.Parameters.AddWithValue(GE.A(27002),routes);
							command.Parameters.AddWithValue(GE.A(27041),backupRoutes);
							command.Parameters.AddWithValue(GE.A(13838),item.ck.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(13857),item.O);
							command.Parameters.AddWithValue(GE.A(13928),item.cm);
							command.Parameters.AddWithValue(GE.A(13951),item.P);
							command.Parameters.AddWithValue(GE.A(13974),item.S);
							command.Parameters.AddWithValue(GE.A(13999),item.Q);
							command.Parameters.AddWithValue(GE.A(14020),item.R);
							command.Parameters.AddWithValue(GE.A(13815),item.E);
							command.Parameters.AddWithValue(GE.A(14041),item.W);
							command.Parameters.AddWithValue(GE.A(27138),item.ct.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(14114),item.cu);
							command.Parameters.AddWithValue(GE.A(27159),item.cv);
							command.Parameters.AddWithValue(GE.A(27200),item.cw);
							count += command.ExecuteNonQuery();

							// Destinations that get a message are no longer idle
							string usedDestinations = "";
							string itemRoutes = item.H;
							if(itemRoutes == ""){
								itemRoutes = item.I;
							}
							foreach(string destination in idleDestinations.Keys){
								if(itemRoutes.Contains(GE.A(649) + destination + GE.A(649))){
									usedDestinations = usedDestinations + GE.A(25073) + destination;
								}
							}
							if(usedDestinations != ""){
								foreach(string destination in usedDestinations.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries)){
									idleDestinations.Remove(destination);
								}
							}
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}

			if(count != items.Count){
				long notUpdated = items.Count - count;
				logger.A(DateTime.Now,OC.C,GE.A(30411) + notUpdated.ToString() + GE.A(30520),"",GE.A(27239));
			}
		}

		#endregion

		#region method RouteToDestinations

		/// <summary>
		/// Assigns queued items to the specified destinations. Returns items per destination name.
		/// </summary>
		public Hashtable RouteToDestinations(ArrayList destinations)
		{
			Hashtable routedItems = new Hashtable();
			MessageQueue.W route;
			string routes, backupRoutes;
			int n;
			string itemRoutes;
			ArrayList finished = new ArrayList();
			ArrayList pending = new ArrayList();
			Hashtable queuedDestinations = new Hashtable();
			bool found;
			MessageQueue.BB foundDestination;
			int updated = 0;
			if(queueSize > 0){
				foreach(MessageQueue.BB destination in destinations){
					if(!idleDestinations.ContainsKey(destination.A)){
						pending.Add(destination);
					}
				}
				if(pending.Count > 0){
					try{
						EnableDatabaseUsage();
						using(SQLiteTransaction transaction = connection.BeginTransaction()){
							using(SQLiteCommand command = connection.CreateCommand()){
								command.CommandText = GE.A(30535);
								using(SQLiteDataReader reader = command.ExecuteReader()){
									while(pending.Count > 0 && reader.Read()){
										itemRoutes = (string)reader[GE.A(30636)];
										if(itemRoutes == ""){
											itemRoutes = (string)reader[GE.A(30673)];
										}
										if((long)reader[GE.A(15954)] == 100L){
											if(TO.A(new DateTime((long)reader[GE.A(30708)]),DateTime.Now)){
												if(itemRoutes == ""){
													continue;
												}
												finished = new ArrayList();
												found = false;
												foundDestination = null;
												foreach(MessageQueue.BB destination in pending){
													if(itemRoutes.Contains(GE.A(649) + destination.A + GE.A(649))){
														if(!found){
															found = true;
															foundDestination = destination;
															if(!routedItems.ContainsKey(destination.A)){
																routedItems.Add(destination.A,new ArrayList());
															}
															((ArrayList)routedItems[destination.A]).Add(ReadQueueItem(reader,true));
															destination.B--;
															if(destination.B == 0){
																finished.Add(destination);
															}
														}
														if(!queuedDestinations.ContainsKey(destination.A)){
															queuedDestinations.Add(destination.A,null);
														}
													}
												}
												// Move the used destination to the end of the list
												if(foundDestination != null){
													pending.Remove(foundDestination);
													pending.Add(foundDestination);
												}
												foreach(MessageQueue.BB destination in finished){
													pending.Remove(destination);
												}
												continue;
											}
										}
										foreach(MessageQueue.BB destination in pending){
											if(itemRoutes.Contains(GE.A(649) + destination.A + GE.A(649))){
												if(!queuedDestinations.ContainsKey(destination.A)){
													queuedDestinations.Add(destination.A,null);
												}
											}
										}
									}
									// Whole queue read, remember destinations without queued items
									if(!reader.Read()){
										idleDestinations.Clear();
										foreach(MessageQueue.BB destination in destinations){
											if(!queuedDestinations.ContainsKey(destination.A)){
												idleDestinations.Add(destination.A,destination);
											}
										}
									}
								}

								command.CommandText = GE.A(30727);
								foreach(string destinationName in routedItems.Keys){
									foreach(MessageQueue.X item in (ArrayList)routedItems[destinationName]){
										item.cm = 101L;
										item.P = GE.A(31509) + destinationName + GE.A(770);
										item.J = destinationName;
										if(item.ci.Count > 0){
											n = 0;
											route = null;
											while(route == null && n < item.ci.Count){
												route = (MessageQueue.W)item.ci[n];
												if(route.A == destinationName){
													route.cf--;
												}
												else{
													route = null;
												}
												n++;
											}
											if(route != null && route.cf <= 0L){
												item.ci.Remove(route);
											}
										}
										else if(item.cj.Count > 0){
											n = 0;
											route = null;
											while(route == null && n < item.cj.Count){
												route = (MessageQueue.W)item.cj[n];
												if(route.A == destinationName){
													route.cf--;
												}
												else{
													route = null;
												}
												n++;
											}
											if(route != null && route.cf <= 0L){
												item.cj.Remove(route);
											}
										}
										routes = "";
										for(n=0;n<item.ci.Count;n++){
											if(routes != ""){
												routes = routes + GE.A(25073);
											}
											routes = string.Concat(new object[]{routes,GE.A(649),((MessageQueue.W)item.ci[n]).A,GE.A(30406),((MessageQueue.W)item.ci[n]).cf});
										}
										backupRoutes = "";
										for(n=0;n<item.cj.Count;n++){
											if(backupRoutes != ""){
												backupRoutes = backupRoutes + GE.A(25073);
											}
											backupRoutes = string.Concat(new object[]{backupRoutes,GE.A(649),((MessageQueue.W)item.cj[n]).A,GE.A(30406),((MessageQueue.W)item.cj[n]).cf});
										}
										command.Parameters.Clear();
										command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
										command.Parameters.AddWithValue(GE.A(17703),item.co);
										command.Parameters.AddWithValue(GE.A(8953),item.J);
										command.Parameters.AddWithValue(GE.A(13790),item.K);
										command.Parameters.AddWithValue(GE.A(27002),routes);
										command.Parameters.AddWithValue(GE.A(27041),backupRoutes);
										command.Parameters.AddWithValue(GE.A(13928),item.cm);
										command.Parameters.AddWithValue(GE.A(13951),item.P);
										command.Parameters.AddWithValue(GE.A(13974),item.S);
										command.Parameters.AddWithValue(GE.A(13999),item.Q);
										command.Parameters.AddWithValue(GE.A(14020),item.R);
										command.Parameters.AddWithValue(GE.A(27159),item.cv);
										command.Parameters.AddWithValue(GE.A(27200),item.cw);
										updated += command.ExecuteNonQuery();
									}
								}
							}
							transaction.Commit();
						}

						int total = 0;
						foreach(string destinationName in routedItems.Keys){
							total += ((ArrayList)routedItems[destinationName]).Count;
						}
						if(updated != total){
							logger.A(DateTime.Now,OC.C,GE.A(31564),"",GE.A(27239));
						}
					}
					catch(Exception x){
						logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
					}
				}
			}
			return routedItems;
		}

		#endregion

		#region method ProcessAll

		public long ProcessAll(JC handler)
		{
			return this.ProcessAll(handler,false);
		}

		public long ProcessAll(JC handler,bool reset)
		{
			long count = 0;
			ArrayList items = new ArrayList();
			if(queueSize > 0){
				try{
					EnableDatabaseUsage();
					using(SQLiteTransaction transaction = connection.BeginTransaction()){
						using(SQLiteCommand command = connection.CreateCommand()){
							command.CommandText = GE.A(9216);
							using(SQLiteDataReader reader = command.ExecuteReader()){
								while(reader.Read()){
									items.Add(ReadQueueItem(reader,false));
								}
							}
							command.CommandText = GE.A(31667);
							foreach(MessageQueue.X item in items){
								if(reset){
									item.cm = bl;
								}
								handler.A(item);
								command.Parameters.Clear();
								command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
								command.Parameters.AddWithValue(GE.A(13928),item.cm);
								command.Parameters.AddWithValue(GE.A(27002),item.H);
								command.Parameters.AddWithValue(GE.A(27041),item.I);
								command.Parameters.AddWithValue(GE.A(27159),item.cv);
								command.Parameters.AddWithValue(GE.A(27200),item.cw);
								command.Parameters.AddWithValue(GE.A(17703),item.co);
								count += command.ExecuteNonQuery();
							}
						}
						transaction.Commit();
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}
			}
			idleDestinations.Clear();
			return count;
		}

		#endregion

		#region method FetchAccountItems

		/// <summary>
		/// Fetches queued items of the specified account.
		/// </summary>
		public ArrayList FetchAccountItems(string account,long count)
		{
			ArrayList items = new ArrayList();
			if(AccountHasItems(account)){
				try{
					EnableDatabaseUsage();
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(32163) + count.ToString();
						command.Parameters.AddWithValue(GE.A(9126),account);
						using(SQLiteDataReader reader = command.ExecuteReader()){
							while(reader.Read()){
								items.Add(ReadQueueItem(reader,true));
							}
						}
						SetAccountHasItems(account,items.Count > 0);
						if(items.Count == 0){
							command.CommandText = GE.A(32329);
							if((long)command.ExecuteScalar() == 0L){
								hasQueueItems = false;
							}
						}
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}
			}
			return items;
		}

		#endregion

		#region method FetchByID

		public ArrayList ams(ArrayList items)
		{
			ArrayList result = new ArrayList();
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(32406);
						foreach(MessageQueue.X item in items){
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(17703),item.co);
							using(SQLiteDataReader reader = command.ExecuteReader()){
								if(reader.Read()){
									MessageQueue.AB pair = new MessageQueue.AB();
									pair.A = ReadQueueItem(reader,true);
									pair.B = item;
									result.Add(pair);
								}
							}
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return result;
		}

		public MessageQueue.X A(string messageId,string account)
		{
			MessageQueue.X item = null;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(32493);
					command.Parameters.AddWithValue(GE.A(13771),messageId);
					command.Parameters.AddWithValue(GE.A(9126),account);
					command.Parameters.AddWithValue(GE.A(13928),bl);
					using(SQLiteDataReader reader = command.ExecuteReader()){
						if(reader.Read()){
							item = ReadQueueItem(reader,true);
						}
					}
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return item;
		}

		public ArrayList amt(ArrayList keys)
		{
			ArrayList result = new ArrayList();
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(32651);
						foreach(string key in keys){
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(13878),key);
							using(SQLiteDataReader reader = command.ExecuteReader()){
								if(reader.Read()){
									result.Add(ReadQueueItem(reader,true));
								}
							}
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return result;
		}

		public MessageQueue.X A(TimeSpan age)
		{
			MessageQueue.X item = null;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(32778);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
					command.Parameters.AddWithValue(GE.A(13928),200);
					using(SQLiteDataReader reader = command.ExecuteReader()){
						if(reader.Read()){
							item = ReadQueueItem(reader,true);
						}
					}
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return item;
		}

		#endregion

		#region method FetchUnroutable

		public ArrayList FetchUnroutable(string[] destinations,TimeSpan age)
		{
			long id;
			string resetSql, deleteSql;
			List<long> ids = new List<long>();
			string selectSql;
			ArrayList result = new ArrayList();
			Dictionary<string,string> destinationKeys = new Dictionary<string,string>();
			string routes, backupRoutes;
			bool routeFound = false;
			bool backupRouteFound = false;
			if(queueSize > 0){
				foreach(string destination in destinations){
					TK.A(destinationKeys,GE.A(649) + destination + GE.A(649),destination);
				}
				resetSql = GE.A(32980);
				selectSql = GE.A(33154);
				deleteSql = GE.A(33275);
				try{
					EnableDatabaseUsage();
					using(SQLiteTransaction transaction = connection.BeginTransaction()){
						using(SQLiteCommand command = connection.CreateCommand()){
							command.CommandText = resetSql;
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
							command.ExecuteNonQuery();
							command.Parameters.Clear();
							command.CommandText = selectSql;
							using(SQLiteDataReader reader = command.ExecuteReader()){
								while(reader.Read()){
									routeFound = false;
									backupRouteFound = false;
									id = (long)reader[GE.A(7293)];
									routes = (string)reader[GE.A(30636)];
									if(!string.IsNullOrEmpty(routes)){
										foreach(string route in routes.Split(new char[]{','})){
											if(destinationKeys.ContainsKey(route.Split(new char[]{':'})[0])){
												routeFound = true;
												break;
											}
										}
									}
									if(!routeFound){
										backupRoutes = (string)reader[GE.A(30673)];
										if(!string.IsNullOrEmpty(backupRoutes)){
											foreach(string route in backupRoutes.Split(new char[]{','})){
												if(destinationKeys.ContainsKey(route.Split(new char[]{':'})[0])){
													backupRouteFound = true;
													break;
												}
											}
										}
									}
									if(!routeFound){
										if(!string.IsNullOrEmpty(routes)){
											ids.Add(id);
										}
										if(!backupRouteFound){
											result.Add(ReadQueueItem(reader,false));
										}
									}
								}
							}
							if(ids.Count > 0){
								command.CommandText = deleteSql;
								foreach(long itemId in ids){
									command.Parameters.Clear();
									command.Parameters.AddWithValue(GE.A(17703),itemId);
									command.ExecuteNonQuery();
								}
							}
						}
						transaction.Commit();
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message + GE.A(5417) + deleteSql,x.ToString(),GE.A(27239));
				}
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Gets if queue has items.
		/// </summary>
		public bool A()
		{
			return queueSize > 0L;
		}

		#region method ReadQueueItem

		private MessageQueue.X ReadQueueItem(SQLiteDataReader reader,bool parseRoutes)
		{
			MessageQueue.X item = new MessageQueue.X();
			item.co = (long)reader[GE.A(7293)];
			item.cg = (string)reader[GE.A(15620)];
			item.B = (string)reader[GE.A(15643)];
			item.C = (string)reader[GE.A(15662)];
			item.D = (string)reader[GE.A(15876)];
			item.ch = (long)reader[GE.A(15899)];
			item.E = (string)reader[GE.A(15685)];
			item.M = (string)reader[GE.A(15706)];
			item.N = (string)reader[GE.A(33400)];
			item.J = (string)reader[GE.A(15729)];
			item.K = (string)reader[GE.A(15748)];
			item.H = (string)reader[GE.A(30636)];
			item.I = (string)reader[GE.A(30673)];
			item.ck = new DateTime((long)reader[GE.A(15771)]);
			item.O = (string)reader[GE.A(15811)];
			item.cm = (long)reader[GE.A(15954)];
			item.P = (string)reader[GE.A(15975)];
			item.S = (string)reader[GE.A(15996)];
			item.Q = (string)reader[GE.A(16019)];
			item.R = (string)reader[GE.A(16038)];
			item.F = (string)reader[GE.A(15924)];
			item.G = (string)reader[GE.A(15937)];
			item.T = (string)reader[GE.A(15830)];
			item.V = (string)reader[GE.A(33427)];
			item.U = (string)reader[GE.A(15853)];
			item.W = (string)reader[GE.A(1)];
			item.Y = (string)reader[GE.A(18028)];
			item.cu = (long)reader[GE.A(16168)];
			item.cv = (long)reader[GE.A(33466)];
			item.cw = (long)reader[GE.A(33505)];
			item.L = (string)reader[GE.A(16145)];
			if(parseRoutes){
				string[] parts;
				MessageQueue.W route;
				foreach(string entry in item.H.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries)){
					parts = entry.Split(new char[]{':'},StringSplitOptions.RemoveEmptyEntries);
					if(parts.Length == 2){
						route = new MessageQueue.W();
						route.A = MG.A(parts[0],new char[]{'*'});
						try{
							route.cf = long.Parse(parts[1]);
						}
						catch{
							route.cf = 2L;
						}
						item.ci.Add(route);
					}
				}
				foreach(string entry in item.I.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries)){
					parts = entry.Split(new char[]{':'},StringSplitOptions.RemoveEmptyEntries);
					if(parts.Length == 2){
						route = new MessageQueue.W();
						route.A = MG.A(parts[0],new char[]{'*'});
						try{
							route.cf = long.Parse(parts[1]);
						}
						catch{
							route.cf = 2L;
						}
						item.cj.Add(route);
					}
				}
			}
			return item;
		}

		#endregion

		public void amz()
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(33542);
					command.Parameters.AddWithValue(GE.A(33748),101);
					command.Parameters.AddWithValue(GE.A(33777),100);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
					command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		#region method DeleteMessages

		/// <summary>
		/// Deletes queue items with the specified IDs.
		/// </summary>
		public void D(ArrayList ids)
		{
			long deleted = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand deleteCommand = connection.CreateCommand()){
						using(SQLiteCommand selectCommand = connection.CreateCommand()){
							deleteCommand.CommandText = GE.A(33806);
							selectCommand.CommandText = GE.A(33889);
							foreach(long id in ids){
								selectCommand.Parameters.Clear();
								selectCommand.Parameters.AddWithValue(GE.A(17703),id);
								using(SQLiteDataReader reader = selectCommand.ExecuteReader()){
									if(reader.Read()){
										DecreaseAccountQueueSize((string)reader[GE.A(15706)],1);
									}
								}
								deleteCommand.Parameters.Clear();
								deleteCommand.Parameters.AddWithValue(GE.A(17703),id);
								deleted += deleteCommand.ExecuteNonQuery();
							}
						}
					}
					transaction.Commit();
					queueSize -= deleted;
					if(queueSize == 0L){
						accountQueueSizes.Clear();
					}
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			if(deleted != ids.Count){
				logger.A(DateTime.Now,OC.C,string.Format(GE.A(33996),ids.Count - deleted),"",GE.A(27239));
			}
		}

		public void E(ArrayList ids)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					string sql = GE.A(34162);
					for(int i=0;i<ids.Count;i++){
						if(i != 0){
							sql = sql + GE.A(25073);
						}
						sql = sql + ((long)ids[i]).ToString();
					}
					sql = sql + GE.A(12142);
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		#endregion

		#region QueueSize

		/// <summary>
		/// Gets number of queued messages.
		/// </summary>
		public long ana()
		{
			return queueSize;
		}

		/// <summary>
		/// Resets queue size.
		/// </summary>
		public void anc()
		{
			queueSize = 0L;
			accountQueueSizes.Clear();
		}

		private void IncreaseAccountQueueSize(string account,long count)
		{
			if(accountQueueSizes.ContainsKey(account)){
				accountQueueSizes[account] = accountQueueSizes[account] + count;
				return;
			}
			accountQueueSizes.Add(account,count);
		}

		private void DecreaseAccountQueueSize(string account,long count)
		{
			if(accountQueueSizes.ContainsKey(account)){
				accountQueueSizes[account] = accountQueueSizes[account] - count;

				// Remove values what are 0 or less.
				if(accountQueueSizes[account] <= 0L){
					accountQueueSizes.Remove(account);
				}
			}
		}

		/// <summary>
		/// Gets queued messages count per account.
		/// </summary>
		public Dictionary<string,long> anb()
		{
			return accountQueueSizes;
		}

		#endregion

		#region method Clear

		/// <summary>
		/// Deletes all queue items.
		/// </summary>
		public long Clear()
		{
			long affectedRows = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(24951);
						affectedRows = command.ExecuteNonQuery();
					}
					transaction.Commit();
					anc();
				}
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(24938);
					affectedRows = command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return affectedRows;
		}

		#endregion

		#region method DeleteExpiredMessages

		/// <summary>
		/// Deletes expired messages.
		/// </summary>
		public long DeleteExpiredMessages(TimeSpan age)
		{
			long count = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand deleteCommand = connection.CreateCommand()){
					using(SQLiteCommand selectCommand = connection.CreateCommand()){
						selectCommand.CommandText = GE.A(34247);
						deleteCommand.CommandText = GE.A(33806);
						selectCommand.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
						using(SQLiteDataReader reader = selectCommand.ExecuteReader()){
							while(reader.Read()){
								deleteCommand.Parameters.Clear();
								deleteCommand.Parameters.AddWithValue(GE.A(17703),(long)reader[GE.A(7293)]);
								count += deleteCommand.ExecuteNonQuery();
								if(count > 0L){
									DecreaseAccountQueueSize((string)reader[GE.A(15706)],1);
								}
							}
						}
						queueSize -= count;
						if(queueSize == 0L){
							accountQueueSizes.Clear();
						}
					}
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return count;
		}

		#endregion

		#region Account flags

		private void SetAccountHasItems(string account,bool hasItems)
		{
			if(accountHasItems.ContainsKey(account)){
				accountHasItems[account] = hasItems;
				return;
			}
			accountHasItems.Add(account,hasItems);
		}

		private bool AccountHasItems(string account)
		{
			bool hasItems = true;
			if(accountHasItems.ContainsKey(account)){
				hasItems = accountHasItems[account];
			}
			return hasItems;
		}

		public bool B()
		{
			return hasQueueItems;
		}

		#endregion

		#region Message parts

		/// <summary>
		/// Stores message parts.
		/// </summary>
		public void A(ArrayList parts,bool stored)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						string sql = GE.A(34381);
						if(stored){
							command.CommandText = sql.Replace(GE.A(35451),GE.A(35480));
							hasStoredParts = true;
						}
						else{
							command.CommandText = sql.Replace(GE.A(35451),GE.A(18043));
							hasNewParts = true;
						}
						for(int i=0;i<parts.Count;i++){
							MessageQueue.Y part = (MessageQueue.Y)parts[i];
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
							command.Parameters.AddWithValue(GE.A(13633),part.A);
							command.Parameters.AddWithValue(GE.A(13658),part.B);
							command.Parameters.AddWithValue(GE.A(13679),part.C);
							command.Parameters.AddWithValue(GE.A(13704),part.D);
							command.Parameters.AddWithValue(GE.A(13857),part.E);
							command.Parameters.AddWithValue(GE.A(17300),part.db);
							command.Parameters.AddWithValue(GE.A(17325),part.dc);
							command.Parameters.AddWithValue(GE.A(17368),part.dd);
							command.Parameters.AddWithValue(GE.A(17405),part.G);
							command.Parameters.AddWithValue(GE.A(13815),part.H);
							command.Parameters.AddWithValue(GE.A(8953),part.I);
							command.Parameters.AddWithValue(GE.A(13790),part.J);
							command.Parameters.AddWithValue(GE.A(9126),part.K);
							command.Parameters.AddWithValue(GE.A(13838),part.df.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(15441),part.dg.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(14041),part.M);
							command.Parameters.AddWithValue(GE.A(13756),part.F);
							command.Parameters.AddWithValue(GE.A(17416),part.O);
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		public ArrayList anf(string account,long count)
		{
			ArrayList parts = new ArrayList();
			if(hasNewParts){
				try{
					EnableDatabaseUsage();
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(35509) + count.ToString();
						command.Parameters.AddWithValue(GE.A(9126),account);
						using(SQLiteDataReader reader = command.ExecuteReader()){
							while(reader.Read()){
								parts.Add(ReadPart(reader));
							}
						}
						if(parts.Count == 0){
							command.CommandText = GE.A(9727);
							if((long)command.ExecuteScalar() == 0L){
								hasNewParts = false;
							}
						}
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}
			}
			return parts;
		}

		private MessageQueue.Y ReadPart(SQLiteDataReader reader)
		{
			MessageQueue.Y part = new MessageQueue.Y();
			part.di = (long)reader[GE.A(7293)];
			part.A = (string)reader[GE.A(15620)];
			part.B = (string)reader[GE.A(15643)];
			part.C = (string)reader[GE.A(15662)];
			part.D = (string)reader[GE.A(15876)];
			part.E = (string)reader[GE.A(15811)];
			part.db = (long)reader[GE.A(17881)];
			part.dc = (long)reader[GE.A(17904)];
			part.dd = (long)reader[GE.A(17945)];
			part.G = (string)reader[GE.A(7168)];
			part.H = (string)reader[GE.A(15685)];
			part.I = (string)reader[GE.A(15729)];
			part.J = (string)reader[GE.A(15748)];
			part.K = (string)reader[GE.A(15706)];
			part.df = new DateTime((long)reader[GE.A(15771)]);
			part.dg = new DateTime((long)reader[GE.A(15788)]);
			part.M = (string)reader[GE.A(1)];
			part.F = (string)reader[GE.A(15924)];
			part.O = (string)reader[GE.A(18001)];
			return part;
		}

		public void F(ArrayList ids)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					string sql = GE.A(35657);
					for(int i=0;i<ids.Count;i++){
						if(i != 0){
							sql = sql + GE.A(25073);
						}
						sql = sql + ((long)ids[i]).ToString();
					}
					sql = sql + GE.A(12142);
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		/// <summary>
		/// Joins parts with already stored parts. Returns the completed messages.
		/// </summary>
		public ArrayList amu(ArrayList parts)
		{
			ArrayList completed = new ArrayList();
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						foreach(MessageQueue.Y part in parts){
							command.CommandText = GE.A(35728);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(13857),part.E);
							bool isComplete = false;
							using(SQLiteDataReader reader = command.ExecuteReader()){
								isComplete = CombineParts(part,reader);
							}
							if(isComplete){
								completed.Add(part);
								command.CommandText = GE.A(35839);
								command.Parameters.Clear();
								command.Parameters.AddWithValue(GE.A(13857),part.E);
								command.ExecuteNonQuery();
							}
							else{
								command.CommandText = GE.A(35946);
								command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
								command.Parameters.AddWithValue(GE.A(13633),part.A);
								command.Parameters.AddWithValue(GE.A(13658),part.B);
								command.Parameters.AddWithValue(GE.A(13679),part.C);
								command.Parameters.AddWithValue(GE.A(13704),part.D);
								command.Parameters.AddWithValue(GE.A(13857),part.E);
								command.Parameters.AddWithValue(GE.A(17300),part.db);
								command.Parameters.AddWithValue(GE.A(17325),part.dc);
								command.Parameters.AddWithValue(GE.A(17368),part.dd);
								command.Parameters.AddWithValue(GE.A(17405),part.G);
								command.Parameters.AddWithValue(GE.A(13815),part.H);
								command.Parameters.AddWithValue(GE.A(8953),part.I);
								command.Parameters.AddWithValue(GE.A(13790),part.J);
								command.Parameters.AddWithValue(GE.A(9126),part.K);
								command.Parameters.AddWithValue(GE.A(13838),part.df.Ticks.ToString());
								command.Parameters.AddWithValue(GE.A(15441),part.dg.Ticks.ToString());
								command.Parameters.AddWithValue(GE.A(13756),part.F);
								command.Parameters.AddWithValue(GE.A(14041),part.M);
								command.ExecuteNonQuery();
								hasStoredParts = true;
							}
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return completed;
		}

		private bool CombineParts(MessageQueue.Y part,SQLiteDataReader reader)
		{
			bool combined = false;
			bool allPartsFound = false;
			ArrayList allParts = new ArrayList();
			string text = "";
			string ids = "";
			allParts.Add(part);
			while(reader.Read()){
				allParts.Add(ReadPart(reader));
			}
			if(allParts.Count == part.dd){
				allPartsFound = true;
				bool found;
				for(int number=1;number<allParts.Count + 1;number++){
					found = false;
					foreach(MessageQueue.Y storedPart in allParts){
						if(storedPart.db == number){
							found = true;
							text = text + storedPart.C;
							if(ids != ""){
								ids = ids + GE.A(25073);
							}
							ids = ids + storedPart.H;
						}
					}
					if(!found){
						allPartsFound = false;
					}
				}
				if(allPartsFound){
					part.dc = allParts.Count;
					part.C = text;
					part.H = ids;
					combined = true;
				}
			}
			return combined;
		}

		public ArrayList amy(TimeSpan age)
		{
			ArrayList parts = new ArrayList();
			if(hasStoredParts){
				try{
					EnableDatabaseUsage();
					using(SQLiteTransaction transaction = connection.BeginTransaction()){
						using(SQLiteCommand command = connection.CreateCommand()){
							command.CommandText = GE.A(36954);
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
							using(SQLiteDataReader reader = command.ExecuteReader()){
								while(reader.Read()){
									parts.Add(ReadPart(reader));
								}
							}
							if(parts.Count == 0){
								command.CommandText = GE.A(37094);
								if((long)command.ExecuteScalar() == 0L){
									hasStoredParts = false;
								}
							}
						}
						transaction.Commit();
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}
			}
			return parts;
		}

		public void G(ArrayList ids)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					string sql = GE.A(37167);
					for(int i=0;i<ids.Count;i++){
						if(i != 0){
							sql = sql + GE.A(25073);
						}
						sql = sql + ((long)ids[i]).ToString();
					}
					sql = sql + GE.A(12142);
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		#endregion

		#region Retry items

		public void H(ArrayList items)
		{
			hasRetryItems = true;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(37248);
						for(int i=0;i<items.Count;i++){
							MessageQueue.X item = (MessageQueue.X)items[i];
							SetAccountHasRetryItems(item.M,true);
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
							command.Parameters.AddWithValue(GE.A(13838),item.ck.Ticks);
							command.Parameters.AddWithValue(GE.A(15441),item.cl.Ticks);
							command.Parameters.AddWithValue(GE.A(9126),item.M);
							command.Parameters.AddWithValue(GE.A(8953),item.J);
							command.Parameters.AddWithValue(GE.A(13857),item.O);
							command.Parameters.AddWithValue(GE.A(13928),item.cm);
							command.Parameters.AddWithValue(GE.A(13951),item.P);
							command.Parameters.AddWithValue(GE.A(13999),item.Q);
							command.Parameters.AddWithValue(GE.A(14020),item.R);
							command.Parameters.AddWithValue(GE.A(14020),item.R);
							command.Parameters.AddWithValue(GE.A(14041),item.W);
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		public ArrayList ang(string account,long count)
		{
			ArrayList items = new ArrayList();
			if(AccountHasRetryItems(account)){
				try{
					EnableDatabaseUsage();
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(37850) + count.ToString();
						command.Parameters.AddWithValue(GE.A(9126),account);
						using(SQLiteDataReader reader = command.ExecuteReader()){
							while(reader.Read()){
								items.Add(ReadRetryItem(reader));
							}
						}
						SetAccountHasRetryItems(account,items.Count > 0);
						if(items.Count == 0){
							command.CommandText = GE.A(38006);
							if((long)command.ExecuteScalar() == 0L){
								hasRetryItems = false;
							}
						}
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}
			}
			return items;
		}

		public bool B(string messageKey)
		{
			bool exists = false;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(38077);
					command.Parameters.AddWithValue(GE.A(13857),messageKey);
					exists = (long)command.ExecuteScalar() > 0L;
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return exists;
		}

		public void I(ArrayList items)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(38225);
						for(int i=0;i<items.Count;i++){
							MessageQueue.X item = (MessageQueue.X)items[i];
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks.ToString());
							command.Parameters.AddWithValue(GE.A(13857),item.O);
							command.Parameters.AddWithValue(GE.A(13928),item.cm);
							command.Parameters.AddWithValue(GE.A(13951),item.P);
							command.Parameters.AddWithValue(GE.A(13974),item.S);
							command.Parameters.AddWithValue(GE.A(13999),item.Q);
							command.Parameters.AddWithValue(GE.A(14020),item.R);
							if(item.cl != DateTime.MaxValue){
								command.Parameters.AddWithValue(GE.A(15441),item.cl);
							}
							else{
								command.Parameters.AddWithValue(GE.A(15441),null);
							}
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		private MessageQueue.X ReadRetryItem(SQLiteDataReader reader)
		{
			MessageQueue.X item = new MessageQueue.X();
			item.A = true;
			item.co = (long)reader[GE.A(7293)];
			item.M = (string)reader[GE.A(15706)];
			item.J = (string)reader[GE.A(15729)];
			item.ck = new DateTime((long)reader[GE.A(15771)]);
			item.cl = new DateTime((long)reader[GE.A(15788)]);
			item.O = (string)reader[GE.A(15811)];
			item.cm = (long)reader[GE.A(15954)];
			item.P = (string)reader[GE.A(15975)];
			item.Q = (string)reader[GE.A(16019)];
			item.R = (string)reader[GE.A(16038)];
			item.W = (string)reader[GE.A(1)];
			return item;
		}

		public void J(ArrayList ids)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					string sql = GE.A(38669);
					for(int i=0;i<ids.Count;i++){
						if(i != 0){
							sql = sql + GE.A(25073);
						}
						sql = sql + ((long)ids[i]).ToString();
					}
					sql = sql + GE.A(12142);
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		private void SetAccountHasRetryItems(string account,bool hasItems)
		{
			if(accountHasRetryItems.ContainsKey(account)){
				accountHasRetryItems[account] = hasItems;
				return;
			}
			accountHasRetryItems.Add(account,hasItems);
		}

		private bool AccountHasRetryItems(string account)
		{
			bool hasItems = true;
			if(accountHasRetryItems.ContainsKey(account)){
				hasItems = accountHasRetryItems[account];
			}
			return hasItems;
		}

		public bool C()
		{
			return hasRetryItems;
		}

		#endregion

		#region Scheduled items

		public void K(ArrayList items)
		{
			hasScheduledItems = true;
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(38748);
						for(int i=0;i<items.Count;i++){
							MessageQueue.Z item = (MessageQueue.Z)items[i];
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Ticks);
							command.Parameters.AddWithValue(GE.A(39112),DateTime.Now.Add(new TimeSpan(0,0,30)).Ticks);
							command.Parameters.AddWithValue(GE.A(8953),item.dj);
							command.Parameters.AddWithValue(GE.A(13857),item.dk);
							command.Parameters.AddWithValue(GE.A(39145),0);
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		public void L(ArrayList items)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(39184);
						for(int i=0;i<items.Count;i++){
							MessageQueue.Z item = (MessageQueue.Z)items[i];
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(17703),item.A);
							command.Parameters.AddWithValue(GE.A(39112),item.B);
							command.Parameters.AddWithValue(GE.A(39145),item.C);
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		public ArrayList D(string name,long count)
		{
			ArrayList items = new ArrayList();
			if(hasScheduledItems){
				try{
					EnableDatabaseUsage();
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(39418) + count.ToString();
						command.Parameters.AddWithValue(GE.A(8953),name);
						command.Parameters.AddWithValue(GE.A(39112),DateTime.Now.Ticks);
						using(SQLiteDataReader reader = command.ExecuteReader()){
							while(reader.Read()){
								MessageQueue.Z item = new MessageQueue.Z();
								item.A = (long)reader[GE.A(7293)];
								item.dj = (string)reader[GE.A(15729)];
								item.dk = (string)reader[GE.A(15811)];
								item.C = (long)reader[GE.A(39648)];
								items.Add(item);
							}
						}
						if(items.Count == 0){
							command.CommandText = GE.A(39685);
							if((long)command.ExecuteScalar() == 0L){
								hasScheduledItems = false;
							}
						}
					}
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}
			}
			return items;
		}

		public void M(ArrayList keys)
		{
			try{
				EnableDatabaseUsage();
				using(SQLiteTransaction transaction = connection.BeginTransaction()){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = GE.A(39756);
						for(int i=0;i<keys.Count;i++){
							string key = (string)keys[i];
							command.Parameters.Clear();
							command.Parameters.AddWithValue(GE.A(13857),key);
							command.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		#endregion

		#region Settings

		/// <summary>
		/// Stores setting value.
		/// </summary>
		public void C(string name,string value)
		{
			object currentValue = null;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(39861) + EscapeSql(name) + GE.A(39960);
					currentValue = command.ExecuteScalar();
				}
				if(currentValue != null){
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = string.Concat(new string[]{GE.A(39963),EscapeSql(name),GE.A(40036),EscapeSql(value),GE.A(40067),EscapeSql(currentValue.ToString()),GE.A(39960)});
						command.ExecuteNonQuery();
					}
				}
				else{
					using(SQLiteCommand command = connection.CreateCommand()){
						command.CommandText = string.Concat(new string[]{GE.A(40098),EscapeSql(name),GE.A(40219),EscapeSql(value),GE.A(40226)});
						command.ExecuteNonQuery();
					}
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		/// <summary>
		/// Gets setting value or the default value if not set.
		/// </summary>
		public string amw(string name,string defaultValue)
		{
			string value = defaultValue;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(40231) + EscapeSql(name) + GE.A(39960);
					using(SQLiteDataReader reader = command.ExecuteReader()){
						using(DataTable table = new DataTable()){
							table.Load(reader);
							if(table.Rows.Count > 0){
								value = table.Rows[0].ItemArray[0].ToString();
							}
						}
					}
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return value;
		}

		private static string EscapeSql(string value)
		{
			if(value == null){
				return null;
			}
			return value.Replace("'","''");
		}

		#endregion

		#region method EnableDatabaseUsage

		/// <summary>
		/// Opens and creates(if neccessary) SQLite DB and gets queue size.
		/// </summary>
		private void EnableDatabaseUsage()
		{
			if(connection == null){
				string account;
				long count;
				try{
					connection = new SQLiteConnection(GE.A(2132) + dataPath + GE.A(7552));
					connection.Open();
				}
				catch(Exception x){
					logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
				}

				if(connection != null){
					EnableOrUpgradeDB();
					try{
						queueSize = 0L;
						using(SQLiteCommand command = connection.CreateCommand()){
							command.CommandText = GE.A(40342);
							using(SQLiteDataReader reader = command.ExecuteReader()){
								while(reader.Read()){
									account = (string)reader[GE.A(15706)];
									count = (long)reader[GE.A(40540)];
									IncreaseAccountQueueSize(account,count);
									queueSize += count;
								}
							}
						}
					}
					catch(Exception x){
						logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
					}
				}
			}
		}

		#endregion

		#region method EnableOrUpgradeDB

		/// <summary>
		/// Creates new db or upgrades to new version.
		/// </summary>
		private void EnableOrUpgradeDB()
		{
			try{
				string tableSql;
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(19187);
					command.ExecuteNonQuery();
					tableSql = GE.A(40555);
					command.CommandText = tableSql.Replace(GE.A(35451),GE.A(16197));
					command.ExecuteNonQuery();
					TryExecute(command,GE.A(41517));
					TryExecute(command,GE.A(22182));
					TryExecute(command,GE.A(41647));
					TryExecute(command,GE.A(22307));
					TryExecute(command,GE.A(41789));
					TryExecute(command,GE.A(21420));
					TryExecute(command,GE.A(41914));
					TryExecute(command,GE.A(42044));
					TryExecute(command,GE.A(22042));
					TryExecute(command,GE.A(21543));
					TryExecute(command,GE.A(42161));
					TryExecute(command,GE.A(42313));
					command.CommandText = GE.A(42463);
					command.ExecuteNonQuery();
					command.CommandText = tableSql.Replace(GE.A(35451),GE.A(42635));
					command.ExecuteNonQuery();
					TryExecute(command,GE.A(42668));
					TryExecute(command,GE.A(42810));
					TryExecute(command,GE.A(42925));
					TryExecute(command,GE.A(43079));
					TryExecute(command,GE.A(43217));
					TryExecute(command,GE.A(43353));
					TryExecute(command,GE.A(43483));
					TryExecute(command,GE.A(43613));
					TryExecute(command,GE.A(43765));
					TryExecute(command,GE.A(43903));
					TryExecute(command,GE.A(44067));
					command.CommandText = GE.A(44229);
					command.ExecuteNonQuery();

					tableSql = GE.A(44417);
					command.CommandText = tableSql.Replace(GE.A(35451),GE.A(18043));
					command.ExecuteNonQuery();
					TryExecute(command,GE.A(45211));
					TryExecute(command,GE.A(20036));
					TryExecute(command,GE.A(20151));
					command.CommandText = GE.A(45332);
					command.ExecuteNonQuery();
					command.CommandText = tableSql.Replace(GE.A(35451),GE.A(35480));
					command.ExecuteNonQuery();
					TryExecute(command,GE.A(45472));
					TryExecute(command,GE.A(45604));
					TryExecute(command,GE.A(45729));
					command.CommandText = GE.A(45867);
					command.ExecuteNonQuery();

					command.CommandText = GE.A(46035);
					command.ExecuteNonQuery();
					TryExecute(command,GE.A(46573));
					TryExecute(command,GE.A(46703));
					TryExecute(command,GE.A(46826));
					command.CommandText = GE.A(46949);
					command.ExecuteNonQuery();

					command.CommandText = GE.A(47125);
					command.ExecuteNonQuery();
					command.CommandText = GE.A(47495);
					command.ExecuteNonQuery();
					command.CommandText = GE.A(1690);
					command.ExecuteNonQuery();
				}

				if(amw(GE.A(1972),"") == ""){
					C(GE.A(1972),DateTime.Now.Ticks.ToString());
				}
				if(amw(GE.A(47699),"") == ""){
					C(GE.A(47699),D(DateTime.Now.Ticks.ToString()));
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
		}

		private void TryExecute(SQLiteCommand command,string sql)
		{
			try{
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
			catch{
			}
		}

		#endregion

		#region Cleanup

		public long B(TimeSpan age)
		{
			long affectedRows = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(47724);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
					affectedRows = command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return affectedRows;
		}

		public long C(TimeSpan age)
		{
			long affectedRows = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(47839);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
					affectedRows = command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return affectedRows;
		}

		public long D(TimeSpan age)
		{
			long affectedRows = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(47940);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
					affectedRows = command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return affectedRows;
		}

		public long E(TimeSpan age)
		{
			long affectedRows = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(48051);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
					affectedRows = command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return affectedRows;
		}

		public long F(TimeSpan age)
		{
			long affectedRows = 0;
			try{
				EnableDatabaseUsage();
				using(SQLiteCommand command = connection.CreateCommand()){
					command.CommandText = GE.A(48160);
					command.Parameters.AddWithValue(GE.A(1295),DateTime.Now.Subtract(age).Ticks);
					affectedRows = command.ExecuteNonQuery();
				}
			}
			catch(Exception x){
				logger.A(DateTime.Now,OC.C,x.Message,x.ToString(),GE.A(27239));
			}
			return affectedRows;
		}

		#endregion

		/// <summary>
		/// Encodes/decodes text with a simple character XOR.
		/// </summary>
		public string D(string value)
		{
			StringBuilder source = new StringBuilder(value);
			StringBuilder result = new StringBuilder(value.Length);
			char c;
			for(int i=0;i<value.Length;i++){
				c = source[i];
				c = (char)(c ^ 124);
				result.Append(c);
			}
			return result.ToString();
		}

		#region class W

		/// <summary>
		/// Route destination with remaining tries.
		/// </summary>
		public class W
		{
			public string A = "";
			public long cf = 3L;

			public W()
			{
			}
		}

		#endregion

		#region class X

		/// <summary>
		/// Queue item.
		/// </summary>
		public class X
		{
			public bool A;
			public bool cn;
			public bool cq;
			public long cr;
			public long cu;
			public bool cy;
			public string cg = "";
			public string B = "";
			public string C = "";
			public string D = "";
			public long ch = 1L;
			public string E = "";
			public string F = GE.A(2396);
			public string G = "";
			public ArrayList ci = new ArrayList();
			public ArrayList cj = new ArrayList();
			public string H = "";
			public string I = "";
			public DateTime ck = DateTime.Now;
			public DateTime cl = DateTime.MaxValue;
			public string J = "";
			public string K = "";
			public string L = "";
			public string M = "";
			public string N = "";
			public string O = "";
			public long cm = -1L;
			public string P = "";
			public string Q = "";
			public string R = "";
			public string S = "";
			public long co = -1L;
			public long cp = -1L;
			public string T = Guid.NewGuid().ToString();
			public string U = "";
			public string V = Guid.NewGuid().ToString();
			public string W = "";
			public string cs = "";
			public string Y = "";
			public string Z = "";
			public DateTime ct = DateTime.MinValue;
			public long cv = -1L;
			public long cw = -1L;
			public bool cx = true;

			public X()
			{
			}

			public X(MessageQueue.X item)
			{
				this.A = item.A;
				cg = item.cg;
				this.B = item.B;
				this.C = item.C;
				this.D = item.D;
				ch = item.ch;
				E = item.E;
				this.F = item.F;
				G = item.G;
				ci = item.ci;
				cj = item.cj;
				H = item.H;
				I = item.I;
				ck = item.ck;
				cl = item.cl;
				J = item.J;
				K = item.K;
				this.L = item.L;
				M = item.M;
				N = item.N;
				this.O = item.O;
				cm = item.cm;
				P = item.P;
				Q = item.Q;
				R = item.R;
				cn = item.cn;
				S = item.S;
				co = item.co;
				cp = item.cp;
				cq = item.cq;
				T = item.T;
				this.V = item.V;
				U = item.U;
				cr = item.cr;
				this.W = item.W;
				cs = item.cs;
				this.Y = item.Y;
				this.Z = item.Z;
				ct = item.ct;
				cu = item.cu;
				cv = item.cv;
				cw = item.cw;
				cx = item.cx;
				cy = item.cy;
			}
		}

		#endregion

		#region class Y

		/// <summary>
		/// Message part.
		/// </summary>
		public class Y
		{
			public string A = "";
			public string B = "";
			public string C = "";
			public string D = "";
			public string E = "";
			public string F = "";
			public long db = 1L;
			public long dc = 1L;
			public long dd = 1L;
			public bool de = true;
			public string G = "";
			public string H = "";
			public string I = "";
			public string J = "";
			public string K = "";
			public DateTime df = DateTime.Now;
			public DateTime dg = DateTime.Now;
			public long dh = -1L;
			public string L = "";
			public long di = -1L;
			public string M = "";
			public string N = "";
			public string O = "";

			public Y()
			{
			}

			public Y(MessageQueue.Y part)
			{
				this.A = part.A;
				this.B = part.B;
				this.C = part.C;
				this.D = part.D;
				E = part.E;
				this.F = part.F;
				db = part.db;
				dc = part.dc;
				dd = part.dd;
				de = part.de;
				G = part.G;
				H = part.H;
				I = part.I;
				J = part.J;
				K = part.K;
				df = part.df;
				dg = part.dg;
				dh = part.dh;
				this.L = part.L;
				di = part.di;
				M = part.M;
				N = part.N;
				this.O = part.O;
			}
		}

		#endregion

		#region class Z

		/// <summary>
		/// Scheduled item.
		/// </summary>
		public class Z
		{
			public long B;
			public long C;
			public long A = -1L;
			public string dj = "";
			public string dk = "";

			public Z()
			{
			}
		}

		#endregion

		#region class AB

		public class AB
		{
			public MessageQueue.X A;
			public MessageQueue.X B;

			public AB()
			{
			}
		}

		#endregion

		#region class BB

		/// <summary>
		/// Destination with number of items it can take.
		/// </summary>
		public class BB
		{
			public long dq;
			public long B;
			public string A = GE.A(48269);

			public BB()
			{
			}
		}

		#endregion
	}
}
