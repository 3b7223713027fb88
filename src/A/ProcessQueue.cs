/*
 * Drives queued messages through their states and hands them and their notifications to user
 * accounts. Most batch methods walk their input once, sort each message into ArrayLists such as
 * rescheduled, per-user, event and finished-id lists, and flush each non-empty list to the
 * database field, the eventLog field or config only after the loop. Route building fills the
 * target and source route lists, and the result handling in C reads them back to count attempts,
 * reschedule or finish each message. When monitoring is on, a finished message is also copied to
 * one configured account, and a status from 200 to 299 counts as delivered. The periodic passes
 * for timeouts, per-user hand-over, reports and cleanup take their counts and ages from config or
 * from fixed spans.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace A
{
	/// <summary>
	/// Summary description for ProcessQueue.
	/// </summary>
	public class ProcessQueue
	{
		/// <summary>
		/// Store that the batch methods read from, and that their collected lists are written back
		/// to after each loop.
		/// </summary>
		private MessageQueue			database;
		private GD			eventLog;		
		private JC		config;
		private OC		log;

		private TimeSpan	shortTimeout		= new TimeSpan(0,5,0);
		private TimeSpan	longTimeoutA	= new TimeSpan(1,0,0);	//1 * 60 * 60 * 1000;
		private TimeSpan	longTimeoutB		= new TimeSpan(1,0,0);	//1 * 60 * 60 * 1000;
		/// <summary>
		/// One hour, passed to database.amy in B() when config.fa.hj is set.
		/// </summary>
		private TimeSpan	notificationTimeout			= new TimeSpan(1,0,0);	//1 * 60 * 60 * 1000;
		private TimeSpan	longTimeoutC			= new TimeSpan(1,0,0); //1 * 60 * 60 * 1000;


		/// <summary>
		/// Mailbox names found on the last anj() run; anj replaces the whole table each time, so a
		/// name counts as new only if the previous run did not list it.
		/// </summary>
		private Hashtable unavailableMailboxes = new Hashtable();

		/// <summary>
		/// Keeps the four collaborators exactly as passed; the methods call them without null
		/// checks.
		/// </summary>
		public ProcessQueue(MessageQueue dbFactory,GD eventLogFactory,OC logFactory,JC configFactory)
		{
			database		= dbFactory;
			eventLog	= eventLogFactory;
			
			config	= configFactory;
			log		= logFactory;
		}

		#region method A

		/// <summary>
		/// Marks queued messages as being transferred.
		/// </summary>
		/// <param name="na">Queued messages.</param>
		public void A(ArrayList na)
		{
			MessageQueue.X		message							= null;
			ArrayList	incomplete			= new ArrayList();
			ArrayList	updated			= new ArrayList();
			ArrayList	active		= new ArrayList();

			string			text			= "";
			string			details			= "";
			StackTrace		trace			= null;

			int				i			= 0;
			string			monitorUser			= "";
			// Looked up once per batch; an empty result means no monitor copy is made for any
			// message.
			monitorUser			= A();

			for(i=0;i<na.Count;i++)
			{
				message = (MessageQueue.X)na[i];

				// Check if recipients or senders aren't specified
				if(message.H == "" || message.I == "")
				{
					// These messages skip the status change, monitoring and the counter, and go
					// back through database.Enqueue after the loop.
					incomplete.Add(message);
					continue;
				}

				message.P		= GE.A(51697);
				message.cm		= MessageQueue.bp;

				if(monitorUser != "")
				{
					// The monitor copy is skipped when the monitoring user already owns the
					// message, so that user never gets it twice.
					if(monitorUser != message.M)
					{
						this.A(monitorUser,message);
					}
				}

				// The same object goes into both lists: one feeds database.InsertRetry and the
				// other the GD.BD.C event record.
				updated.Add(message);
				active.Add(message);
				
				// If monitoring enabled for this user, log
				if(config.A(message.M,JC.EC.A) > 0)
				{
					// Runs the per-user hand-over for the owner straight away, so the message
					// reaches them in this same call.
					this.A(message.M);
				}
				
				text = GE.A(51752) + config.aoe(message.M) + GE.A(51873);
				// A single-frame StackTrace records the current location for the details text of
				// the log entry.
				trace			= new StackTrace(new StackFrame(true));	
				details = text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
				
				// Counted once for each message that passed the field check.
				config.fe.hx++;
			}

			if(incomplete.Count > 0)
			{
				// Only incomplete messages are re-enqueued; their event record uses GD.BD.B, not
				// the GD.BD.C used for the rest.
				database.Enqueue(incomplete);
				eventLog.A(incomplete,GD.BD.B);
			}

			if(updated.Count > 0)
			{
				database.InsertRetry(updated);
			}

			if(active.Count > 0)
			{			
				eventLog.A(active,GD.BD.C);
			}
		}

		#endregion

		#region method B

		/// <summary>
		/// Builds the recipient and sender routes of the messages from their stored settings.
		/// </summary>
		/// <param name="na"></param>
		public void B(ArrayList na)
		{
			MessageQueue.X		message						= null;
			MessageQueue.X		original					= null;
			MessageQueue.W		route = null;
			ArrayList	updated		= new ArrayList();
			// database.ams gets the whole batch; each MessageQueue.AB it returns pairs the working
			// message A with the stored original B.
			ArrayList	settings		= database.ams(na);

			string[]	entries		= null;
			string[]	fields		= null;

			string		user		= "";
			JC.MB		mailbox			= null;
			MessageQueue.AB		setting			= null;

			IEnumerator settingEnumerator = settings.GetEnumerator();
	 		while (settingEnumerator.MoveNext())		
			{
				setting = (MessageQueue.AB)settingEnumerator.Current;
			
				original			= setting.B;
				message			= setting.A;

				message.B		= original.B;
				message.cg		= original.cg;
				message.C		= original.C;
				message.D		= original.D;
				// ci is replaced, not cleared, so routes from an earlier run never carry over.
				message.ci		= new ArrayList();

				//Recipients
				entries		= original.L.Split(';');

				// Entries are separated by ';', and each is a name optionally followed by ':' and
				// a number. For example, "x:3" gives cf 3, "x:0" and "x:-2" give cf 1, and "x:abc"
				// keeps the cf the new route started with, because the conversion error is
				// swallowed.
				message.H		= "";
							
				for(int i=0;i<entries.Length;i++)
				{
					fields = entries[i].Split(':');

					// Split always returns at least one element, so this test never fails; an
					// empty entry still goes through the lookups below.
					if(fields.Length > 0)
					{
						user		= config.anv( fields[0] );
						mailbox		= config.ano(user);
						// A null user skips the entry; only a non-empty user whose mailbox has
						// both fq and fr set can become a route.
						if(user != null)
						{
							if(user != "" && mailbox.fq && mailbox.fr)
							{
								// Login only if we don't have a valid session already
								if(!config.anw(user))
								{
									// Each accepted entry adds one route to ci and one segment to
									// H, so both hold the targets in the same order.
									route = new MessageQueue.W();
									route.A	= user;
									if(fields.Length > 1)
									{
										try
										{
											route.cf = Convert.ToInt64(fields[1]);
											// Counts below 1 are raised to 1.
											if(route.cf < 1)
											{
												route.cf = 1;
											}	
										}
										catch{}
									}

									// The GE.A(25073) separator goes only between segments, never
									// before the first one.
									if(message.H != "")
									{
										message.H = message.H + GE.A(25073);
									}
									message.H = message.H + GE.A(649)
										+ route.A + GE.A(30406)
										+ route.cf;

									message.ci.Add(route);
								}
							}
						}
					}
				}
				
				// Senders
				message.cj = new ArrayList();
				entries		= original.I.Split(';');

				message.I		= "";
							
				for(int i=0;i<entries.Length;i++)
				{
					fields = entries[i].Split(':');

					if(fields.Length > 0)
					{
						user		= config.anv( fields[0] );
						mailbox		= config.ano(user);
						if(user != null)
						{
							if(user != "" && mailbox.fq && mailbox.fr)
							{
								// Login only if we don't have a valid session already
								if(!config.anw(user))
								{
									route = new MessageQueue.W();
									route.A	= user;
									if(fields.Length > 1)
									{
										try
										{
											route.cf = Convert.ToInt64(fields[1]);
											if(route.cf < 1)
											{
												route.cf = 1;
											}	
										}
										catch{}
									}

									if(message.I != "")
									{
										message.I = message.I + GE.A(25073);
									}
									message.I = message.I + GE.A(649)
										+ route.A + GE.A(30406)
										+ route.cf;

									message.cj.Add(route);
								}
							}
						}
					}
				}						
				
				// Every processed pair ends in state MessageQueue.bl, even when no route was
				// accepted.
				message.cm = MessageQueue.bl;
				updated.Add(message);
			}

			if(updated.Count > 0)
			{
				// An empty result from database.ams makes the whole method a no-op.
				database.Update(updated);
			}
		}

		#endregion

		#region method C (transfer queue items)

		/// <summary>
		/// Applies transfer results to the queued messages.
		/// </summary>
		/// <param name="na"></param>
		public void C(ArrayList na)
		{
			// Copies the transfer result from the stored original onto each message, then takes
			// one of three paths. A status of 200 to 299 finishes it as delivered. A failure on a
			// message whose earlier status was below 200 either reschedules it while routes remain
			// or finishes it. A message that was already at 200 or more has its earlier status and
			// text restored. The collected lists are flushed after the loop.
			MessageQueue.X		message					= null;
			MessageQueue.X		original				= null;
			MessageQueue.Z	report				= null;
			ArrayList	finishedIds	= new ArrayList();
			ArrayList	users		= new ArrayList();
			ArrayList	userUpdates		= new ArrayList();
			ArrayList	active	= new ArrayList();
			ArrayList	rescheduled	= new ArrayList();
			ArrayList	reports		= new ArrayList();
			long		previousStatus			= 0;
			string		previousText			= "";
			ArrayList	settings			= new ArrayList();
			string		monitorUser = "";
			monitorUser = A();

			settings = database.ams(na);
			MessageQueue.AB setting;
			bool found;
			bool isRescheduled;
			MessageQueue.W route,newRoute;

			IEnumerator settingEnumerator = settings.GetEnumerator();
	 		while (settingEnumerator.MoveNext())		
			{
				setting = (MessageQueue.AB)settingEnumerator.Current;
				original = setting.B;
				message = setting.A;
				// Saved before the copy below overwrites them, because the restore branch needs
				// the status and text from before this result.
				previousStatus		= message.cm;
				previousText		= message.P;

				message.E = original.E;
				message.J = original.J;
				message.K = original.K;

				// An empty D in the result keeps the message's current D.
				if(original.D != "")
				{
					message.D = original.D;
				}

				message.O = original.O;
				message.ch = original.ch;
				message.cm = original.cm;
				message.P = original.P;
				message.Q = original.Q;
				message.R = original.R;
				message.W = original.W;
				// With cx set, one segment is appended to S: J, GE.A(30406), the status, and then
				// Q when it is non-empty. So S grows by one entry per reported attempt.
				if(original.cx == true)
				{
					if(message.S != "")
					{
						message.S		= message.S + GE.A(25073);
					}
					message.S			= message.S + GE.A(649) + message.J + GE.A(30406) + original.cm.ToString();
					if(message.Q != "")
					{
						message.S		= message.S + GE.A(5851) + message.Q;
					}
				}

				message.ck = original.ck;
				message.cl = original.cl;

				// 200 to 299 inclusive counts as delivered, whatever the earlier status was.
				if(message.cm >= 200 && message.cm <= 299)
				{			
					//-- OnDelivered
					if(message.M != "")
					{
						// The owner gets the delivered message only through config.C, and only
						// when config.A is positive for them; this path adds nothing to
						// userUpdates.
						if(config.A(message.M,JC.EC.A) > 0)
						{
							config.C(message.M,message);
						}
					}

					if(monitorUser != "")
					{
						if(monitorUser != message.M)
						{
							this.A(monitorUser,message);
						}
					}

					active.Add(message);

					// co goes to database.D after the loop, and V goes to the GD.BD.G event
					// record.
					finishedIds.Add(message.co);

					users.Add(message.V);

					// fe.hw counts deliveries; the finishing paths below count into fe.hx instead.
					config.fe.hw++;	
				}
				else
				{	
					// Only a message whose earlier status was below 200 can be rescheduled;
					// anything at 200 or more goes to the restore branch.
					if(previousStatus < 200)
					{		
						//-- Prepare rescheduling
						
						if(original.cy == true) 
						{
							//clear all routes
							message.ci.Clear();
							// Both lists are emptied before the cx branch below runs.
							message.cj.Clear();
						}


						// With cx set, one attempt is taken from cv while target routes exist,
						// otherwise from cw while source routes exist. For example, cv 2 becomes
						// 1, and a second such failure brings it to 0, which clears ci and H
						// below.
						if(original.cx == true)
						{
							if(message.ci.Count > 0)
							{
								message.cv--;
							}
							else if(message.cj.Count > 0)
							{
								message.cw--;
							}
						}
						else
						{
							// Without cx, the route named original.J gets its cf raised by one,
							// searching targets first and then sources. A name not found is added
							// as a new target route with cf 1.
							found = false;
							IEnumerator routeEnumerator = message.ci.GetEnumerator();
	 						while (routeEnumerator.MoveNext())		
							{
								route = (MessageQueue.W)routeEnumerator.Current;
								if(route.A == original.J)
								{
									route.cf = route.cf + 1;
									found = true;
									break;
								}
							}

							if(found == false)
							{
								IEnumerator senderEnumerator = message.cj.GetEnumerator();
	 							while (senderEnumerator.MoveNext())		
								{
									route = (MessageQueue.W)senderEnumerator.Current;
									if(route.A == original.J)
									{
										route.cf = route.cf + 1;
										found = true;
										break;
									}									
								}
							}


							if(found == false)
							{
								newRoute = new MessageQueue.W();
								newRoute.A = original.J;
								newRoute.cf = 1;
								message.ci.Add(newRoute);
							}
						}

						// Only exactly 0 clears the list and its text, and the test runs whether
						// or not cx decremented the count.
						if(message.cv == 0)
						{
							message.ci.Clear();							
							message.H		= "";
						}

						if(message.cw == 0)
						{
							message.cj.Clear();
							message.I = "";
						}

						isRescheduled = false;

						// Setting cn rules out rescheduling. Otherwise, while any route remains,
						// the message goes back to state bl and ct moves config.fa.hc seconds
						// ahead when that value is positive; for example, 600 gives now plus 10
						// minutes.
						if(original.cn == false)
						{
							if (message.ci.Count > 0 || message.cj.Count > 0)
							{
								message.cm = MessageQueue.bl;
						
								// Message set retry time
								if(config.fa.hc > 0)
								{
									message.ct = DateTime.Now + new TimeSpan(0,0,config.fa.hc);
								}

								// Rescheduled messages are written with database.Update and skip
								// all the finishing bookkeeping below.
								rescheduled.Add(message);
								isRescheduled = true;
							}
						}

						if(isRescheduled == false)
						{
							if(message.M != "")
							{
								// A status still below 200 after the copy from original is
								// replaced by MessageQueue.bp before the message is handed on.
								if(message.cm < 200)
								{
									message.cm = MessageQueue.bp;
								}

								// An owner with a positive config.A value gets the message through
								// config.C; any other owner gets it through database.InsertRetry
								// after the loop.
								if(config.A(message.M,JC.EC.A) > 0)
								{
									config.C(message.M,message);
								}
								else
								{
									userUpdates.Add(message);
								}							
							}

							if(monitorUser != "")
							{
								if(monitorUser != message.M)
								{
									this.A(monitorUser,message);
								}
							}

							active.Add(message);

							finishedIds.Add(message.co);

							users.Add(message.V);

							config.fe.hx++;
						}
					}
					else
					{
						// Discards this result's status, text, Q and R, and puts back what the
						// message had before, with the same below-200 replacement.
						message.cm = previousStatus;

						if(message.cm < 200)
						{
							message.cm = MessageQueue.bp;
						}

						message.P = previousText;
						
						message.Q = "";
						message.R = "";
						
						if(message.M != "")
						{
							if(config.A(message.M,JC.EC.A) > 0)
							{
								config.C(message.M,message);
							}
							else
							{
								userUpdates.Add(message);
							}
						}

						if(monitorUser != "")
						{
							if(monitorUser != message.M)
							{
								this.A(monitorUser,message);
							}
						}

						active.Add(message);

						finishedIds.Add(message.co);

						users.Add(message.V);

						config.fe.hx++;
					}

					// fe.hy counts results with cx set that were not deliveries, whichever of the
					// paths above they took.
					if(original.cx == true)
					{
						config.fe.hy++;
					}
				}

				//-- Report
				if(original.cq)
				{
					// cq asks for a report record. It takes dj and dk from J and O, sets B to 30
					// days ahead as text and starts C at 0; ank() later advances C.
					report = new MessageQueue.Z();
					report.B		= DateTime.Now.AddDays(30).ToString();
					report.dj	= message.J;
					report.dk		= message.O;
					report.C	= 0;

					reports.Add(report);
				}
			}

			// The writes happen in a fixed order: rescheduled messages, per-user inserts, the
			// event record, reports, and then removal of the finished ids.
			if(rescheduled.Count > 0)
			{				
				database.Update(rescheduled);			
			}

			if(userUpdates.Count > 0)
			{			
				database.InsertRetry(userUpdates);
			}

			if(active.Count > 0)
			{
				eventLog.A(active,GD.BD.C);
			}

			if(reports.Count > 0)
			{
				database.K(reports);
			}

			if(finishedIds.Count > 0)
			{
				database.D(finishedIds);
			}

			// When database.ana() returns 0, eventLog.apl() runs instead, and the GD.BD.G record
			// for this batch's users is skipped.
			if( database.ana() == 0)
			{
				// Once a day change
				eventLog.apl();
				return;
			}

			if(users.Count > 0)
			{			
				eventLog.A(users,GD.BD.G);
			}
		}
		#endregion

		#region method D (failed transfers)

		/// <summary>
		/// Marks messages as failed for the reported transfer results.
		/// </summary>
		/// <param name="na"></param>
		public void D(ArrayList na)
		{
			// Matches each result with a non-empty G to a stored message through database.A(G, M);
			// results with an empty G or no match are ignored. A match in state MessageQueue.bm is
			// set to bp, handed to config.B under its J, and written back later. Any other match
			// is finished with Q and R cleared and ck set to now.
			MessageQueue.X		message = null;
			ArrayList	finishedIds				= new ArrayList();
			ArrayList	userUpdates				= new ArrayList();
			ArrayList	active	= new ArrayList();
			ArrayList	notified	= new ArrayList();
			ArrayList	users	= new ArrayList();

			
			string monitorUser = "";
			monitorUser = A();

			MessageQueue.X result;

			IEnumerator settingEnumerator = na.GetEnumerator();
 			while (settingEnumerator.MoveNext())		
			{
				result = (MessageQueue.X)settingEnumerator.Current;
				if(result.G != "")
				{				
					message = database.A(result.G,result.M);
					if(message != null)
					{
						if(message.cm == MessageQueue.bm)
						{
							message.cm = MessageQueue.bp;
						
							// P depends only on whether the result's F is empty, and both branches
							// below use the same rule.
							if(result.F == "")
							{
								message.P = ID.app(GE.A(51878));
							}
							else
							{
								message.P = ID.app(GE.A(51949));
							}
						
							// These messages are written back with Update; they are not counted,
							// not added to the removal list, and get no monitor copy.
							notified.Add(message);
							config.B(message.J,message);				
						}
						else
						{
							message.cm = MessageQueue.bp;
							if(result.F == "")
							{
								message.P = ID.app(GE.A(51878));
							}
							else
							{
								message.P = ID.app(GE.A(51949));
							}
					
							message.Q = "";
							message.R = "";
							message.ck = DateTime.Now;

							// Only messages with an owner M go to InsertRetry, but all of them are
							// removed and recorded.
							if(message.M != "")
							{
								userUpdates.Add(message);
							}

							if(monitorUser != "")
							{
								if(monitorUser != message.M)
								{
									this.A(monitorUser,message);
								}
							}
							
							active.Add(message);
						
							finishedIds.Add(message.co);
							users.Add(message.V);
				
							config.fe.hx++;
						}
					}
				}
			}
			
			// The flush order differs from C: the event record comes before the per-user inserts
			// here.
			if(notified.Count > 0)
			{
				database.Update(notified);
			}
			if(active.Count > 0)
			{
				eventLog.A(active,GD.BD.C);
			}
			if(userUpdates.Count > 0)
			{
				database.InsertRetry(userUpdates);
			}
			if(finishedIds.Count > 0)
			{	
				database.D(finishedIds);
			}
			if(users.Count > 0)
			{
				eventLog.A(users,GD.BD.G);
			}
			
		}

		/// <summary>
		/// Marks the messages with the given IDs as failed.
		/// </summary>
		/// <param name="na"></param>
		public void A(string[] na)
		{

			// Follows the same rules as D, but fetches the messages by id through database.amt and
			// always uses the P that D gives a result with an empty F.
			ArrayList	messages				= new ArrayList();
			ArrayList	finishedIds				= new ArrayList();
			ArrayList	userUpdates				= new ArrayList();
			ArrayList	active				= new ArrayList();
			ArrayList	notified	= new ArrayList();
			ArrayList	users	= new ArrayList();

			string monitorUser = "";
			monitorUser = A();
			

			// An empty id array skips the fetch and every store call.
			if (na.Length > 0)
			{
				messages = database.amt(new ArrayList(na));

				MessageQueue.X message;

				IEnumerator settingEnumerator = messages.GetEnumerator();
	 			while (settingEnumerator.MoveNext())		
				{
					message = (MessageQueue.X)settingEnumerator.Current;
							
					if(message.cm == MessageQueue.bm)
					{
						message.cm = MessageQueue.bp;						
						message.P = ID.app(GE.A(51878));
					
						notified.Add(message);
						config.B(message.J,message);				
					}
					else
					{
						message.cm = MessageQueue.bp;
						message.P = ID.app(GE.A(51878));
						message.Q = "";
						message.R = "";
						message.ck = DateTime.Now;

						if(message.M != "")
						{
							userUpdates.Add(message);
						}

						if(monitorUser != "")
						{
							if(monitorUser != message.M)
							{
								this.A(monitorUser,message);
							}
						}
					
						active.Add(message);
				
						finishedIds.Add(message.co);
						users.Add(message.V);
		
						config.fe.hx++;
					}
				}
			
				if(notified.Count > 0)
				{
					database.Update(notified);
				}	
				if(active.Count > 0)
				{
					eventLog.A(active,GD.BD.C);
				}
				if(userUpdates.Count > 0)
				{
					database.InsertRetry(userUpdates);
				}
				if(finishedIds.Count > 0)
				{
					database.D(finishedIds);
				}
				if(users.Count > 0)
				{
					eventLog.A(users,GD.BD.G);
				}			
			}
		}

		#endregion

		#region method A (monitoring)

		/// <summary>
		/// Gets the active monitoring user, or "" if monitoring is off.
		/// </summary>
		public string A()
		{			

			// Returns config.fa.T only when config.fa.hf is set and an account in config.ex has
			// that same A and has fy set; otherwise it returns "". The first matching account
			// wins.
			string		monitorUser		= "";

			if(config.fa.hf == true)
			{
				JC.NB		account		= null;

				IEnumerator settingEnumerator = config.ex.GetEnumerator();
 				while (settingEnumerator.MoveNext())		
				{							
					account = (JC.NB)settingEnumerator.Current;
					if(account.fy)
					{
						if(account.A == config.fa.T)
						{
							monitorUser = account.A;
							break;
						}
					}
				}
			}
			
			return monitorUser;
		}

		/// <summary>
		/// Adds a copy of the message to the monitoring user.
		/// </summary>
		/// <param name="ga">Monitoring user.</param>
		/// <param name="ha">Message.</param>
		public void A(string ga,MessageQueue.X ha)
		{
			// W, M and cm are changed on the object built by new MessageQueue.X(ha), not on ha
			// itself.
			MessageQueue.X		copy			= new MessageQueue.X(ha);

			copy.W = GE.A(52002);
			copy.M		= ga;
			

			if(copy.cm < 200)
			{
				copy.cm = MessageQueue.bp;
			}

			// The copy reaches the monitoring user only through config.C. Without a positive
			// config.A value, only a log entry with the config.anq text is written and the copy is
			// dropped.
			if(config.A(copy.M,JC.EC.A) > 0)
			{
				config.C(copy.M,copy);
				return;
			}

			log.A(DateTime.Now,OC.js,string.Format(GE.A(52063),config.anq(copy.M)),"");
		}

		#endregion

		#region method E

		/// <summary>
		/// Adds message routing to the event log.
		/// </summary>
		/// <param name="na"></param>
		public void E(ArrayList na)
		{				
			// Forwards the batch unchanged as a GD.BD.H event record.
			eventLog.A(na,GD.BD.H);
		}

		#endregion

		#region method F

		/// <summary>
		/// Applies transfer results to the messages and passes them to their target users.
		/// </summary>
		/// <param name="na"></param>
		public void F(ArrayList na)
		{		
			// For each HistoryDatabase.S result, merges B into A, or into a new message when A is
			// null, and builds a HistoryDatabase.R record from it. It then hands the message to
			// each target user: those with a positive config.A value through config.C and the rest
			// through database.H. The monitoring user gets one extra copy unless already among the
			// targets.
			MessageQueue.X		message				= null;
			MessageQueue.X		original				= null;
			ArrayList	eventItems			= new ArrayList();
			ArrayList	userUpdates			= new ArrayList();
			ArrayList	reportIds		= new ArrayList();
			ArrayList	targetUsers				= null;
			Hashtable	notifiedUsers				= new Hashtable();

			string monitorUser = "";
			
			MessageQueue.X		monitorCopy;
			HistoryDatabase.R			item;
			bool foundMonitor	= false;
			JC.NB account = null;

			HistoryDatabase.S result;
			string user;

			IEnumerator accountEnumerator = null;

			// Repeats the lookup done in A(): monitorUser stays empty when hf is off or no account
			// matches.
			if(config.fa.hf == true)
			{
				accountEnumerator = config.ex.GetEnumerator();

				while (accountEnumerator.MoveNext())		
				{
					account = (JC.NB)accountEnumerator.Current;
					if(account.fy)
					{
						if(account.A == config.fa.T)
						{
							monitorUser = account.A;
							break;
						}
					}
				}		
			}


			IEnumerator resultEnumerator = na.GetEnumerator();
			while (resultEnumerator.MoveNext())		
			{
				result = (HistoryDatabase.S)resultEnumerator.Current;
				original = result.B;
				// A null A means a new message is built from O and J, and the targets come from
				// config.ant(J); otherwise the only target is the message's current owner M.
				if(result.A == null)
				{
					message = new MessageQueue.X();
					message.O = original.O;
					message.J = original.J;

					targetUsers = config.ant(original.J);
				}
				else
				{
					message = result.A;

					targetUsers = new ArrayList();

					targetUsers.Add(message.M);
				}
			
				original = result.B;

				if(message.S != "")
				{
					message.S = message.S + GE.A(25073);
				}
				message.S = message.S + GE.A(649) + original.J + GE.A(30406) + original.cm.ToString();
				if(original.Q != "")
				{
					message.S = message.S + GE.A(5851) + original.Q;
				}
			
				// A cm of -1 in the result keeps the message's current status and text P.
				if(original.cm != -1)
				{
					message.cm = original.cm;
					message.P = original.P;
				}

				message.Q = original.Q;
				message.R = original.R;
				
				message.cl = original.cl;
				message.cs = original.cs;
				message.Z = original.Z;
			

				item = new HistoryDatabase.R();
				item.A   = message.O;
				item.B   = message.J;
				item.bh = message.cm;
				item.C   = message.P;
				item.D   = message.Q;
				item.E   = message.R;
				item.F   = message.S;
				item.bi = message.cl;
				item.H  = message.F;
				item.I  = message.G;
				item.J  = message.cs;
				item.K  = message.Z;
			
				// W is combined through global::A.B.A.c before being copied into the record.
				message.W = global::A.B.A.c(message.W,original.W);
			
				item.G  = message.W;

				foundMonitor = false;
				
				// A message with an empty O produces no record, no hand-over and no report.
				if(message.O != "")
				{
					eventItems.Add(item);
					
					IEnumerator userEnumerator = targetUsers.GetEnumerator();
					while (userEnumerator.MoveNext())		
					{
						user = (string)userEnumerator.Current;
						if(user != "")
						{
							// Finding the monitor among the targets suppresses the extra copy
							// further down.
							if(user == monitorUser)
							{
								foundMonitor = true;
							}

							// This is destination for this message
							message.M = user;
							// One message object is reused for every target with M overwritten, so
							// each hand-over passes new MessageQueue.X(message) rather than the
							// shared object.
							if(config.A(message.M,JC.EC.A) > 0)
							{
								// this.A(user) runs once for a user while their key stays in
								// notifiedUsers; the else branch removes the key, so a later hit
								// could run it again.
								if(notifiedUsers.ContainsKey(message.M) == false)
								{
									this.A(message.M);
									notifiedUsers.Add(message.M, null);
								}												

								// A is set on the shared object, so it stays true for later
								// targets of this result, including their database.H copies.
								message.A = true;

								config.C(message.M,new MessageQueue.X(message));
							}
							else
							{
								if(notifiedUsers.ContainsKey(message.M))
								{
									notifiedUsers.Remove(message.M);
								}
							
								userUpdates.Add(new MessageQueue.X(message));
							}
						}
					}

					if(foundMonitor == false)
					{
						if(monitorUser != "")
						{
							// message.M holds the last target assigned in the loop, so only that
							// user is compared here.
							if(monitorUser != message.M)
							{
								monitorCopy = new MessageQueue.X(message);
								monitorCopy.W = GE.A(52002);
								monitorCopy.M		= monitorUser;
								
								// The monitor copy goes only through config.C; without a positive
								// config.A value it is dropped without a log entry.
								if(config.A(monitorCopy.M,JC.EC.A) > 0)
								{
									if(notifiedUsers.ContainsKey(monitorCopy.M) == false)
									{
										this.A(monitorCopy.M);
										notifiedUsers.Add(monitorCopy.M, null);
									}												

									monitorCopy.A = true;

									config.C(monitorCopy.M,monitorCopy);
								}
							}
						}
					}

					// Reports are cleared by O through database.M after the loop.
					if(original.cq == true)
					{
						reportIds.Add(message.O);	
					}
				}
			}

			if(userUpdates.Count > 0)
			{
				database.H(userUpdates);
			}

			if(eventItems.Count > 0)
			{
				eventLog.A(eventItems,GD.BD.D);
			}

			if(reportIds.Count > 0)
			{
				database.M(reportIds);
			}
		}
		#endregion

		#region method ani

		/// <summary>
		/// Passes waiting messages of all users to their mailboxes.
		/// </summary>
		public void ani()
		{
			// Builds one MessageQueue.BB request for each user from config.C() whose
			// config.A(user, JC.YB.A) is positive, with state MessageQueue.bl and that value as B.
			// database.RouteToDestinations answers with a table of message lists keyed by user,
			// and each message is passed to config.A(user, message).
			Hashtable	messagesByUser;
			ArrayList	messages				= null;
			
			ArrayList	requests				= new ArrayList();

			MessageQueue.BB		request				= null;
			long		limit		= 0;

			string[] users = config.C();
			for(int i = 0; i < users.Length; i++)
			{
				limit = config.A(users[i],JC.YB.A);
				if(limit > 0)
				{
					request				= new MessageQueue.BB();
					request.A		= users[i];
					request.dq	= MessageQueue.bl;
					request.B	= limit;

					requests.Add(request);
				}
			}

			
			messagesByUser = database.RouteToDestinations(requests);

			string		user;
				
			MessageQueue.X		message;

			IEnumerator settingEnumerator;
			IEnumerator settingEnumerator2;
			
			settingEnumerator = messagesByUser.Keys.GetEnumerator();
 			while (settingEnumerator.MoveNext())	
			{
				user = (string)settingEnumerator.Current;
				messages		= (ArrayList)messagesByUser[user];

				settingEnumerator2 = messages.GetEnumerator();
 				while (settingEnumerator2.MoveNext())		
				{
					message = (MessageQueue.X)settingEnumerator2.Current;
					config.A(user,message);
				}
			}
		}

		#endregion

		#region method A (user)

		/// <summary>
		/// Hands the pending messages of the user over for delivery.
		/// </summary>
		/// <param name="ga">Username.</param>
		public void A(string ga)
		{
			// Runs two independent passes, each gated by a database flag. With database.B() true,
			// up to config.A(ga, JC.EC.A) items come from FetchAccountItems, and only those
			// config.C accepts are marked through database.E. With database.C() true, the ang
			// items are all marked through database.J, whatever config.C returns.
			MessageQueue.X		message;
			ArrayList	messages			= new ArrayList();
			ArrayList	ids			= new ArrayList();
			
			long		limit	= 0;
			long		sentLimit	= 0;
					
			int			i				= 0;

			if(database.B() == true)
			{
				limit = config.A(ga,JC.EC.A);
				if(limit > 0)
				{
					// Get messages
					messages = database.FetchAccountItems(ga,limit);
					for(i=0;i<messages.Count;i++)
					{
						message = (MessageQueue.X)messages[i];
						if(config.C(ga,message))
						{
							ids.Add(message.co);
						}
					}

					if(ids.Count > 0)
					{
						// Mark messages as user notified
						database.E(ids);
						// Cleared so that the first pass's ids are not sent to database.J in the
						// second.
						ids.Clear();
					}
				}
			}


			if(database.C() == true)
			{
				// Reads the same config key as the first pass, again.
				sentLimit = config.A(ga,JC.EC.A);
				if(sentLimit > 0)
				{
					messages = database.ang(ga,sentLimit);
					for(i=0;i<messages.Count;i++)
					{
						message = (MessageQueue.X)messages[i];
						config.C(ga,message);
						ids.Add(message.co);
					}

					if(ids.Count > 0)
					{
						database.J(ids);
					}
				}
			}
		}

		#endregion

		#region method A (notifications)

		/// <summary>
		/// Transfer notifications to the accounts they are meant for.
		/// </summary>
		/// <param name="na">Notifications</param>
		/// <param name="by">Consolidate afterwards (true) or not (false)</param>
		public void A(ArrayList na,bool by)
		{
			MessageQueue.Y		notification							= null;
			MessageQueue.Y		copy					= null;
			JC.NB		account				= null;

			JC.MB mailbox						= null;
			ArrayList	toSend		= new ArrayList();
			ArrayList	processed		= new ArrayList();

			string targets						= "";
	
			string		text						= "";
			string		details						= "";
			StackTrace	trace						= null;

			bool		delivered				= false;
			for(int i=0;i<na.Count;i++)
			{
				notification = (MessageQueue.Y)na[i];
				// The replacements run in order: GE.A(5417) becomes GE.A(5848) first, then every
				// GE.A(5848) becomes Environment.NewLine.
				notification.C = notification.C.Replace(GE.A(5417),GE.A(5848)).Replace(GE.A(5848),Environment.NewLine);

				targets					= "";
				delivered				= false;

				for(int j=0;j<config.ex.Count;j++)
				{
					account				= (JC.NB)config.ex[j];
					if(config.fa.hf)
					{
						if(account.A == config.fa.T)
						{
							if(account.fy && account.ga)
							{
								delivered = true;

								copy					= new MessageQueue.Y(notification);
								copy.K				= account.A;

								// If this account is defined for delayed consolidation,
								// save it and go on, it will be sent during consolidation event
								if(config.A(account.A,JC.EC.B) > 0)
								{
									config.A(account.A,copy);
								}
								else
								{
									toSend.Add(copy);
								}

								if(targets != "")
								{
									targets = targets + GE.A(25073);
								}
								targets = targets + GE.A(649) + account.A + GE.A(649);
							}
							// continue skips the mailbox check for the monitoring account even
							// when that account did not qualify.
							continue;
						}
					}

					// An account with several matching mailboxes gets one copy and one entry in
					// targets per mailbox.
					for(int k=0;k<account.fx.Count;k++)
					{
						mailbox = (JC.MB)account.fx[k];

						if(mailbox.A == notification.I && mailbox.fs && account.fy && account.ga)
						{
							// A blank O accepts any account; otherwise A(account, O) must find the
							// account's B among the parts of O.
							if(notification.O.Trim() == "" || this.A(account,notification.O))
							{
								delivered = true;

								copy					= new MessageQueue.Y(notification);
								copy.K				= account.A;
						
								// If this account is defined for delayed consolidation,
								// save it and go on, it will be sent during consolidation event
								if(config.A(account.A,JC.EC.B) > 0)
								{
									config.A(account.A,copy);
								}
								else
								{
									toSend.Add(copy);
								}

								if(targets != "")
								{
									targets = targets + GE.A(25073);
								}
								targets = targets + GE.A(649) + account.A + GE.A(649);
							}
						}
					}
				}

				// Unmatched notifications are logged but still marked processed, with an empty K.
				if(!delivered)
				{
					text	= GE.A(52261) + notification.J + GE.A(51873);
					trace			= new StackTrace(new StackFrame(true));	
					details	= text + GE.A(5417) + trace.ToString();
					log.A(DateTime.Now,OC.js,text,details);
				}


				notification.K = targets;

				processed.Add(notification);
			}

			if(processed.Count > 0)
			{
				eventLog.A(processed,GD.BD.E);
			}

			if(toSend.Count > 0)			
			{
				database.A(toSend,false);
			}

			// When by is set and something was queued directly, B(user) runs for every account in
			// config.ex, not only for those that received a copy.
			if(by)
			{
				if(toSend.Count > 0)
				{
					for(int j=0;j<config.ex.Count;j++)
					{
						account				= (JC.NB)config.ex[j];
						this.B(account.A);
					}
				}
			}
		}

		/// <summary>
		/// Splits ma on ';' and compares each trimmed part with the trimmed ha.B. For example, ma "
		/// x ; y" with B "y" gives true; an empty ma yields one empty part, which matches only a
		/// blank B.
		/// </summary>
		private bool A(JC.NB ha,string ma)
		{
			bool		found		= false;
			string[]	aliases;
			aliases = ma.Split(';');
			for(int i=0;i<aliases.Length;i++)
			{
				if(aliases[i].Trim() == ha.B.Trim())
				{
					found = true;
					break;
				}
			}

			return found;			 
		}

		#endregion

		#region method B (consolidation)

		/// <summary>
		/// Consolidates delayed notifications of the user.
		/// </summary>
		/// <param name="ha">Username.</param>
		public void B(string ha)
		{
			// Fetches up to config.A(ha, JC.EC.B) items through database.anf, hands each to
			// config.A(ha, item) and logs any it refuses. Every fetched di, refused ones included,
			// goes to database.F.
			ArrayList	notifications			= null;
			MessageQueue.Y		notification			= null;
			
			string		text	= "";

			string		details = null;

			StackTrace	trace  = null;

			long		limit	= 0;
			ArrayList	ids			= new ArrayList();
			int			i				= 0;

			limit = config.A(ha,JC.EC.B);
			if(limit > 0)
			{
				notifications = database.anf(ha,limit);
				for(i=0;i<notifications.Count;i++)
				{
					notification = (MessageQueue.Y)notifications[i];
					if(config.A(ha,notification) == false)
					{
						text					= GE.A(52393) + ha + GE.A(770);
						trace					= new StackTrace(new StackFrame(true));	
						details					= text + GE.A(5417) + trace.ToString();

						log.A(DateTime.Now,OC.js,text,details);
					}

					ids.Add(notification.di);
				}

				if(ids.Count > 0)
				{
					database.F(ids);
				}
			}
		}

		#endregion

		#region method anj

		/// <summary>
		/// Refreshes the unavailable mailboxes and handles pending messages of all users.
		/// </summary>
		/// <returns>True if a mailbox became unavailable.</returns>
		public bool anj()
		{
			// Rebuilds the set of unavailable mailboxes from config.ey: a mailbox counts when
			// config.anr is false or config.anw is true. changed becomes true only when a name is
			// in the new set but not the old one; a name leaving the set does not count. Both
			// per-user passes then run for each user from config.aob().
			string[]	users;
			int			i			= 0;

			JC.MB		mailbox				= null;

			Hashtable	current		= new Hashtable();
			
			bool		changed		= false;
			

			for(i=0;i<config.ey.Count;i++)
			{				
				mailbox						= (JC.MB)config.ey[i];

				if(config.anr(mailbox.A) == false || config.anw(mailbox.A))
				{
					// Hashtable.Add throws on a duplicate key, so config.ey must not list the same
					// A twice.
					current.Add(mailbox.A,mailbox.A);
					if(unavailableMailboxes.ContainsKey(mailbox.A) == false)
					{
						changed = true;
					}
				}
			}

			unavailableMailboxes	= current;

			users			= config.aob();

			for(i=0;i<users.Length;i++)
			{
				if(config.A(users[i],JC.EC.A) > 0)
				{
					this.A(users[i]);
				}

				if(config.A(users[i],JC.EC.B) > 0)
				{
					this.B(users[i]);
				}
			}

			return changed;
		}

		#endregion

		#region method B (time outs)

		/// <summary>
		/// Fails messages whose transfer has timed out and resends notifications whose timer has elapsed.
		/// </summary>
		public bool B()
		{
			// Fails each message returned by database.FetchUnroutable for the config.C() accounts
			// and the hk-minute age. Each gets status 300, ck set to now, a fixed P and a monitor
			// copy, and is then recorded, inserted and removed by co. When config.fa.hj is set,
			// notifications from database.amy are resent and their di passed to database.G.
			// Returns whether any message timed out.
			ArrayList	expired			= null;
			
			ArrayList	ids			= new ArrayList();
			ArrayList	users				= new ArrayList();

			string		text				= null;
			string		details				= null;
			StackTrace	trace			= null;

			string[]	accounts				= null;
			MessageQueue.X		message				= null;
			MessageQueue.Y		notification				= null;

			// hk is read as minutes; for example, 15 gives a 15-minute span.
			TimeSpan	timeout		= new TimeSpan(0,config.fa.hk,0);
			string		monitorUser					= "";


			monitorUser = A();

			accounts	= config.C();

			expired = database.FetchUnroutable(accounts,timeout);

			if(expired.Count > 0)
			{
				text		= string.Format(GE.A(52754),expired.Count);
				trace	= new StackTrace(new StackFrame(true));
				details	= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);

				for(int i = 0;i<expired.Count;i++)
				{
					message = (MessageQueue.X)expired[i];
					message.cm		= 300;
					message.ck		= DateTime.Now;
					message.P		= GE.A(52898);

					if(monitorUser != "")
					{
						if(monitorUser != message.M)
						{
							this.A(monitorUser,message);
						}
					}

					ids.Add(message.co);
					users.Add(message.V);
				}

				eventLog.A(expired,GD.BD.C);

				database.InsertRetry(expired);
			
				if(ids.Count > 0)
				{
					database.D(ids);
				}
				
				if(database.ana() == 0)
				{
					// Once a day change
					eventLog.apl();
				}
				else
				{
					if(users.Count > 0)
					{			
						eventLog.A(users,GD.BD.G);
					}
				}
			}

			// Added after the if, so an empty result adds 0.
			config.fe.hx = config.fe.hx + expired.Count;

			// ids is reused for the notification ids.
			ids.Clear();

			if(config.fa.hj)
			{
				ArrayList	notifications = database.amy(notificationTimeout);

				if(notifications.Count > 0)
				{
					// false skips the consolidation step of A(list, by).
					this.A(notifications,false);

					for(int i=0;i<notifications.Count;i++)
					{
						notification = (MessageQueue.Y)notifications[i];

						ids.Add(notification.di);
					}	
					text		= string.Format(GE.A(53019),notifications.Count);
					trace	= new StackTrace(new StackFrame(true));
					details	= text + GE.A(5417) + trace.ToString();
					log.A(DateTime.Now,OC.C,text,details);

					if(ids.Count > 0)
					{
						database.G(ids);
					}
				}
			}

			return expired.Count > 0;
		}

		#endregion		

		#region method C (clean up)

		/// <summary>
		/// Removes old records.
		/// </summary>
		public void C(string ha)
		{
			// When config.fa.gu is Remove, eventLog.A gets the date config.fa.gv days from now and
			// the path, blanked when gw is false. After that, six database calls each get the same
			// age, and each logs its count when that count is positive.
			string		text;
			string		details;
			
			string		path					= ha;

			StackTrace	trace;

			// Thirty days, shared by all six database calls below.
			TimeSpan	age			= new TimeSpan(30,0,0,0);

			long		count	= 0;

			if(config.fa.gu == JC.LogMaintenanceOptions.Remove)
			{
				if(config.fa.gw == false)
				{
					path				= "";
				}
				
				eventLog.A(DateTime.Now.AddDays(config.fa.gv),path);
			}

			count = database.DeleteExpiredMessages(age);
			if(count > 0)
			{
				text					= string.Format(GE.A(53225),count);
				trace			= new StackTrace(new StackFrame(true));
				details				= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
			}

			count = database.B(age);
			if(count > 0)
			{
				text					= string.Format(GE.A(53363),count);
				trace			= new StackTrace(new StackFrame(true));
				details				= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
			}

			count = database.C(age);
			if(count > 0)
			{
				text					= string.Format(GE.A(53513),count);
				trace			= new StackTrace(new StackFrame(true));
				details				= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
			}

			count = database.D(age);
			if(count > 0)
			{
				text					= string.Format(GE.A(53649),count);
				trace			= new StackTrace(new StackFrame(true));
				details				= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
			}

			count = database.F(age);
			if(count > 0)
			{
				text					= string.Format(GE.A(53795),count);
				trace			= new StackTrace(new StackFrame(true));
				details				= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
			}

			count = database.E(age);

			if(count > 0)
			{
				text					= string.Format(GE.A(53947),count);
				trace			= new StackTrace(new StackFrame(true));
				details				= text + GE.A(5417) + trace.ToString();
				log.A(DateTime.Now,OC.C,text,details);
			}			
		}

		#endregion

		#region method ank

		/// <summary>
		/// Reschedules pending reports and drops those that were rescheduled too often.
		/// </summary>
		public void ank()
		{
			// For each mailbox in config.ey with a positive config.A(A, JC.YB.B), fetches that
			// many reports through database.D and hands each to config.A. Each report's C then
			// steps forward: 0 reschedules 30 days ahead, 1 three days, 2 one day and 3 seven
			// days, each raising C by one. A report at C 4 or more has its dk dropped through
			// database.M.
			ArrayList	reports			= null;
			
			ArrayList	rescheduled			= new ArrayList();
			ArrayList	dropped				= new ArrayList();
			MessageQueue.Z		report			= null;

			JC.MB		mailbox				= null;

			long		limit			= 0;

			for(int i=0;i<config.ey.Count;i++)
			{
				mailbox					= (JC.MB)config.ey[i];				

				limit					= config.A(mailbox.A,JC.YB.B);
				if(limit > 0)
				{
					reports					= database.D(mailbox.A,limit);
					for(int j=0;j<reports.Count;j++)
					{
						report					= (MessageQueue.Z)reports[j];

						config.A(mailbox.A,report);
					
						// A report from C() starts at 0, so it reaches C 4 after four runs and is
						// dropped on the fifth.
						if(report.C == 0)
						{
							report.B				= DateTime.Now.AddDays(30).ToString();
							report.C++;
							
							rescheduled.Add(report);
						}
						else if(report.C == 1)
						{
							report.B				= DateTime.Now.AddDays(3).ToString();
							report.C++;

							rescheduled.Add(report);
						}
						else if(report.C == 2)
						{
							report.B				= DateTime.Now.AddDays(1).ToString();
							report.C++;
							
							rescheduled.Add(report);
						}
						else if(report.C == 3)
						{
							report.B				= DateTime.Now.AddDays(7).ToString();
							report.C++;
						
							rescheduled.Add(report);
						}
						else
						{
							dropped.Add(report.dk);
						}
					}
				}
			}

			if(rescheduled.Count > 0)
			{
				// Rescheduled reports are written with database.L before the dropped ones are
				// removed.
				database.L(rescheduled);
			}
		
			if(dropped.Count > 0)
			{
				database.M(dropped);
			}
		}

		#endregion
	}
}
