/*
 * Reads an encoded license from program settings, decodes it through C with two fixed keys, and
 * parses its XML elements. From those elements it either writes a new indented XML summary or
 * checks whether the license is still in force. Both public overloads named A (with settings and
 * server time) and B (with settings and server time) build the summary through the private
 * A(string, DateTime). The overload that takes settings and server time also stores the summary
 * under a separate settings key, and A(F) reads that stored copy back. apq reports a failed check
 * by throwing a plain Exception and returns normally when the license passes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace LanmeTec
{
	/// <summary>
	/// Provides licensing methods.
	/// </summary>
	public partial class LD
	{
		/// <summary>
		/// Set only by the constructor.
		/// </summary>
		private OC licenseAgent = null;
		

		public LD(OC agent)
		{
			licenseAgent = agent;
		}

		/// <summary>
		/// Reads license information and saves it when it has changed.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="serverTime"></param>
		/// <returns>License information.</returns>
		public static string A(F settings, DateTime serverTime)
		{
			// The stored value is decoded by C before any XML parsing, so every path into the
			// summary builder works on decoded text.
			string stored = settings.A(GE.A(2109), "");
			string license = C(GE.A(65301), stored, GE.A(65348));
			license = A(license, serverTime);
			
			// Save license to program settings, so we can use it.
			string saved = settings.A(GE.A(60869), "");
			// Skips rewriting the setting when nothing changed. The summary can include a day
			// count computed from the current clock, so the same stored license can still produce
			// a different summary on a later call.
			if(license != saved){
				settings.alt(GE.A(60869), license);
			}
			
			return license;
		}
		
		/// <summary>
		/// Validates license.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="serverTime"></param>
		public static void apq(F settings, DateTime serverTime)
		{
			XmlTextReader r;
			string licenseCode = "";
			string licenseEndDate = "";
			string licenseType = "";

			//--- Parse license.
			try
			{
				string stored = settings.A(GE.A(2109), "");
				string license = C(GE.A(65301), stored, GE.A(65348));
				r = new XmlTextReader(new StringReader(license));
				r.XmlResolver = null;
				while(r.Read()){
					// Every element name is tested on each node, so if an element appears more
					// than once, its last occurrence wins.
					if(r.Name == GE.A(65401)){
						licenseCode = r.ReadString();
					}
					if(r.Name == GE.A(3356)){
						licenseEndDate = r.ReadString();
					}
					if(r.Name == GE.A(65404)){
						licenseType = r.ReadString();
					}
				}
				r.Close();
			}
			catch
			{
			}
			
			// This test runs before the type test, so this code value rejects the license whatever
			// its type is.
			if(licenseCode == GE.A(25098)){
				// License code is invalid.

				throw new Exception();
			}

			// A license whose type matches one of these three values skips every code and date
			// check and passes. Only other types are checked by their code.
			if(licenseType != GE.A(65407) && licenseType != GE.A(65426) && licenseType != GE.A(65445)){
				if(licenseCode == GE.A(2396)){
					return;
				}
				if(licenseCode == GE.A(4749)){
					// The end date here is a tick count. Convert.ToInt64 throws on a non-numeric
					// value, and since this line is outside the try, that exception leaves apq.
					DateTime dt = new DateTime(Convert.ToInt64(licenseEndDate));

					// Ensure that date is not passed.
					if(dt > System.DateTime.Now){
						TimeSpan ts = dt - System.DateTime.Now;

						// ts.Days counts whole days, so an end date 365 days and some hours ahead
						// still passes, while one 366 days ahead throws.
						if(ts.Days > 365){
							// Date max 365 days to future.(tmp protection, if server time is changed far to future.)

							throw new Exception();
						}
					}
					else{
						throw new Exception();
					}
				}
				else if(licenseCode == GE.A(4752) || licenseCode == GE.A(61669)){
					// Here the stored value is a duration in ticks, measured from serverTime
					// rather than from the local clock. For example, 30 days measured from a
					// serverTime 10 days in the past leaves 20 days and passes.
					TimeSpan ts = new TimeSpan(Convert.ToInt64(licenseEndDate));
					// License already passed end date.
					if(DateTime.Now > (serverTime + ts)){
						throw new Exception();
					}
					// Server time validation.
					TimeSpan ts1 = (serverTime + ts) - DateTime.Now;
					// Example: with a 30-day duration and serverTime 10 days ahead of the local
					// clock, 40 days remain; 40 is more than 37, so it throws. A serverTime 5 days
					// ahead leaves 35 days and passes.
					if(ts1.Days > ts.Days + 7){
						// We let max 1 week higher time, otherwise there may be problems, because time is not refreshed immediately.

						throw new Exception();
					}
				}
				else{
					// Any other code value, including an empty one, is rejected.
					throw new Exception();
				}
			}
		}
		
		/// <summary>
		/// Gets license information.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="serverTime"></param>
		/// <returns></returns>
		public static string B(F settings, DateTime serverTime)
		{
			// Builds the same summary as A(F, DateTime) but does not store it back in settings.
			string stored = settings.A(GE.A(2109), "");
			string license = C(GE.A(65301), stored, GE.A(65348));
			license = A(license, serverTime);
			return license;
		}

		/// <summary>
		/// Decodes license and returns license information.
		/// </summary>
		/// <param name="license"></param>
		/// <returns>Returns license information.</returns>
		public static string A(string license)
		{
			// DateTime.MaxValue as the server time makes serverTime.Add throw
			// ArgumentOutOfRangeException for any positive duration in the duration-based code
			// branches. The builder's catch block then turns that into its error document.
			string info = C(GE.A(65301), license, GE.A(65348));
			info = A(info, DateTime.MaxValue);
			return info;
		}

		/// <summary>
		/// Reads saved license information and returns it.
		/// </summary>
		/// <returns></returns>
		public static string A(F settings)
		{
			// Returns the summary last stored by A(F, DateTime), not the decoded license.
			string saved = settings.A(GE.A(60869), "");
			return saved;
		}

		/// <summary>
		/// Decodes license.
		/// </summary>
		public static string B(string license)
		{
			// Returns only the decoded text, with no parsing or checks.
			return C(GE.A(65301), license, GE.A(65348));
		}


		/// <summary>
		/// Parses the decoded license into a LicenseInfo, rejects certain Text and Company values,
		/// and writes a new XML document whose elements depend on the license type. It returns an
		/// empty string when Type is empty. Any exception, including the ones thrown on purpose,
		/// produces a fixed error document instead.
		/// </summary>
		private static string A(string license, DateTime serverTime)
		{
			System.Xml.XmlTextReader reader;
			StringWriter stringWriter;
			XmlTextWriter writer;
			LD.LicenseInfo info;
			string result = "";
			// endDate stays at MaxValue unless a type branch computes one. While it is MaxValue
			// the tick check is skipped, and MaxValue's own tick count is written.
			DateTime endDate = DateTime.MaxValue;
			
			info = new LD.LicenseInfo();
			
			// Read license parameters.
			try
			{
				reader = new System.Xml.XmlTextReader(new StringReader(license));
				reader.XmlResolver = null;
				while(reader.Read()){
					if(reader.Name == GE.A(65464)){
						info.Owner = reader.ReadString();
					}
					if(reader.Name == GE.A(65467)){
						info.Email = reader.ReadString();
					}
					if(reader.Name == GE.A(65470)){
						info.Company = reader.ReadString();
					}
					if(reader.Name == GE.A(65473)){
						info.Text = reader.ReadString();
					}
					if(reader.Name == GE.A(65404)){
						info.Type = reader.ReadString();
					}
					if(reader.Name == GE.A(65476)){
						info.IssueDate = reader.ReadString();
					}
					if(reader.Name == GE.A(65479)){
						info.CustomType = reader.ReadString();
					}
					if(reader.Name == GE.A(65482)){
						info.NumDays = reader.ReadString();
					}
					if(reader.Name == GE.A(65485)){
						info.Period = reader.ReadString();
					}
					if(reader.Name == GE.A(65401)){
						info.Code = reader.ReadString();
					}
					if(reader.Name == GE.A(3356)){
						info.CodeDate = reader.ReadString();
					}
					if(reader.Name == GE.A(65488)){
						info.SupportLink = reader.ReadString();
					}
					if(reader.Name == GE.A(65491)){
						info.PurchaseLink = reader.ReadString();
					}
					if(reader.Name == GE.A(65494)){
						info.SupportEmail = reader.ReadString();
					}
					if(reader.Name == GE.A(65497)){
						info.SoftwareLogin = reader.ReadString();
					}
					if(reader.Name == GE.A(65500)){
						info.StartDate = reader.ReadString();
					}
					if(reader.Name == GE.A(65503)){
						info.EndDate = reader.ReadString();
					}
				}
				reader.Close();



				// A match on any listed Text or Company value throws. The catch block checks the
				// exception message to choose its error text.
				if(
					string.Equals(info.Text, GE.A(65506)) || 
					info.Text == GE.A(65515) || 
					info.Text == GE.A(65536) || 
					info.Text == GE.A(65557) || 
					info.Text == GE.A(65578) || 
					info.Text == GE.A(65601) || 

					info.Company == GE.A(65626) || 
					info.Company == GE.A(65667) || 
					info.Company == GE.A(65708) || 
					info.Company == GE.A(65753) || 
					info.Company == GE.A(65802) || 
					info.Company == GE.A(65847) || 
					info.Company == GE.A(65884) || 
					info.Company == GE.A(65937) || 
					info.Company == GE.A(65994) || 
					info.Company == GE.A(66045) || 
					info.Company == GE.A(66094) || 
					info.Company == GE.A(66131) || 
					info.Company == GE.A(66156) || 
					info.Company == GE.A(66195) || 
					info.Company == GE.A(66226) || 
					info.Company == GE.A(66265) || 
					info.Company == GE.A(66310) || 
					info.Company == GE.A(66347) || 
					info.Company == GE.A(66390) || 
					info.Company == GE.A(66437) || 
					info.Company == GE.A(66488) || 
					info.Company == GE.A(66535) || 
					info.Company == GE.A(66582) || 
					info.Company == GE.A(66621) || 
					info.Company == GE.A(66664) || 
					info.Company == GE.A(66707) || 
					info.Company == GE.A(66746) || 
					info.Company == GE.A(66781) || 
					info.Company == GE.A(66830)
				)
				{
					throw new Exception(GE.A(2396));
				}
				

				// Use this method for valid licenses only.
				if(info.IsValid()){
					// With an empty Type nothing is written, and result stays an empty string.
					stringWriter = new StringWriter();
					writer = new XmlTextWriter(stringWriter);
					writer.Formatting = System.Xml.Formatting.Indented;
					writer.WriteProcessingInstruction(GE.A(2041), GE.A(2048)); 
					
					writer.WriteComment(GE.A(66873));
					
					// Every element written below sits inside this single root element.
					writer.WriteStartElement(GE.A(61984));
					
					writer.WriteElementString(GE.A(54498), info.Owner);
					writer.WriteElementString(GE.A(61438), info.Email);
					writer.WriteElementString(GE.A(61461), info.Company);
					writer.WriteElementString(GE.A(67023), info.IssueDate);
					writer.WriteElementString(GE.A(67062), info.Type);
					if(info.Type == GE.A(65407)){
						// trial license.
						writer.WriteElementString(GE.A(61350), GE.A(67085));
						writer.WriteElementString(GE.A(61375), GE.A(63407));
						writer.WriteElementString(GE.A(61390), GE.A(61781));
						writer.WriteElementString(GE.A(59168), info.Text);
						writer.WriteElementString(GE.A(61486), GE.A(48269));
						writer.WriteElementString(GE.A(61509), GE.A(48269));
						writer.WriteElementString(GE.A(61646), GE.A(2396));
						
						// IssueDate is a tick count. The helper adds whole 365-day years, so 6
						// here means 2190 days after issue.
						endDate = A(info.IssueDate, 6);
					}
					else if(info.Type == GE.A(65426)){
						// temporary
						writer.WriteElementString(GE.A(61350), GE.A(67152));
						writer.WriteElementString(GE.A(61390), GE.A(61781));
						writer.WriteElementString(GE.A(61375), GE.A(63407));
						writer.WriteElementString(GE.A(59168), info.Text);
						writer.WriteElementString(GE.A(61486), GE.A(61669));
						writer.WriteElementString(GE.A(61509), GE.A(61669));
						writer.WriteElementString(GE.A(61646), GE.A(2396));
						writer.WriteElementString(GE.A(61573), "");

						endDate = A(info.IssueDate, 3);
					}
					else if(info.Type == GE.A(65445)){
						// permanent
						writer.WriteElementString(GE.A(61350), GE.A(67221));
						writer.WriteElementString(GE.A(61375), GE.A(63407));
						writer.WriteElementString(GE.A(61390), GE.A(61781));
						writer.WriteElementString(GE.A(59168), info.Text);
						writer.WriteElementString(GE.A(61486), GE.A(2396));
						writer.WriteElementString(GE.A(61509), GE.A(2396));
						writer.WriteElementString(GE.A(61646), GE.A(2396));
						writer.WriteElementString(GE.A(16145), GE.A(67290));
						writer.WriteElementString(GE.A(18001), GE.A(67387));
						
						endDate = A(info.IssueDate, 1);
					}
					else if(info.Type == GE.A(67537)){
						// custom license.

						if(!string.Equals(info.CustomType, GE.A(61672))){
							// The custom type gets a fixed prefix unless it equals one fixed
							// value.
							info.CustomType = string.Concat(GE.A(67550), info.CustomType);
						}

						// License type.
						writer.WriteElementString(GE.A(61350), info.CustomType);
						// License start date.
						writer.WriteElementString(GE.A(61375), info.StartDate);
						// License end date.
						writer.WriteElementString(GE.A(61390), info.EndDate);
						writer.WriteElementString(GE.A(61486), info.Period);
						// License num days.
						writer.WriteElementString(GE.A(61509), info.NumDays);
						// License code.
						if(info.Code == GE.A(25098)){
							// Two code values are copied as they are. The date-based codes write
							// either Code or the expired value, depending on the time left. Any
							// other code writes no code element at all.
							writer.WriteElementString(GE.A(61646), info.Code);
						}
						else if(info.Code == GE.A(2396)){
							writer.WriteElementString(GE.A(61646), info.Code);
							
							// Calculate end date.
							if(info.Period == GE.A(2396)){
								// Period picks 1 or 3 years, and any other period value falls
								// through to 6 years.
								endDate = A(info.IssueDate, 1);
							}
							else if(info.Period == GE.A(61669)){
								endDate = A(info.IssueDate, 3);
							}
							else{
								endDate = A(info.IssueDate, 6);
							}
						}
						else if(info.Code == GE.A(4749)){
							// trial.
							DateTime trialEnd = new DateTime(Convert.ToInt64(info.CodeDate));
							// Check if validity is expired.
							if(trialEnd > DateTime.Now){
								TimeSpan ts = trialEnd - DateTime.Now;
								// Compute num days left.
								int numDaysLeft = ts.Days;
								
								// Uses the same 365-day limit as apq: more than 365 whole days
								// left marks the license expired instead of accepting it.
								if(numDaysLeft > 365){
									// Tmp protection in case of wrong server time change.
									info.Text = ID.app(GE.A(67589));
									writer.WriteElementString(GE.A(61646), GE.A(25098));
								}
								else{
									// ts.Days truncates, so 2 days and 23 hours left is shown as
									// 2.
									info.Text = System.String.Format(ID.app(GE.A(67620)), numDaysLeft);
									writer.WriteElementString(GE.A(61646), info.Code);
								}
							}
							else{
								info.Text = ID.app(GE.A(67589));
								writer.WriteElementString(GE.A(61646), GE.A(25098));
							}
						}
						else if(info.Code == GE.A(4752)){
							// CodeDate is a duration here, measured from serverTime. The next code
							// branch is the same apart from the code value it accepts. For
							// example, 14 days from a serverTime 3 days ago shows 11 days left.
							TimeSpan ts = new TimeSpan(Convert.ToInt64(info.CodeDate));
							
							if(serverTime.Add(ts) > System.DateTime.Now){
								ts = serverTime.Add(ts) - System.DateTime.Now;
								// Compute num days left.
								int numDaysLeft = ts.Days;
								info.Text = System.String.Format(ID.app(GE.A(67620)), numDaysLeft);

								writer.WriteElementString(GE.A(61646), info.Code);
							}
							else{
								info.Text = ID.app(GE.A(67589));
								writer.WriteElementString(GE.A(61646), GE.A(25098));
							}
						}
						else if(info.Code == GE.A(61669)){
							TimeSpan ts = new TimeSpan(Convert.ToInt64(info.CodeDate));

							if(serverTime.Add(ts) > System.DateTime.Now){
								ts = serverTime.Add(ts) - System.DateTime.Now;
								// Compute num days left.
								int numDaysLeft = ts.Days;
								info.Text = System.String.Format(ID.app(GE.A(67620)), numDaysLeft);

								writer.WriteElementString(GE.A(61646), info.Code);
							}
							else{
								info.Text = ID.app(GE.A(67589));
								writer.WriteElementString(GE.A(61646), GE.A(25098));
							}
						}
						
						// License text.
						writer.WriteElementString(GE.A(59168), info.Text);
						
						// Support link.
						if(info.SupportLink != ""){
							// Optional elements are written only when non-empty. Elements missing
							// from the license keep their empty default and are skipped.
							writer.WriteElementString(GE.A(18001), info.SupportLink);	
						}
						// purchase link.
						if(info.PurchaseLink != ""){
							writer.WriteElementString(GE.A(16145), info.PurchaseLink);	
						}
						
						// Support email.
						if(info.SupportEmail != ""){
							writer.WriteElementString(GE.A(61573), info.SupportEmail);	
						}
						
						// Software login.
						if(info.SoftwareLogin != ""){
							writer.WriteElementString(GE.A(61536), info.SoftwareLogin);	
						}
					}

					// Add end date.
					if(endDate != System.DateTime.MaxValue){
						long ticks = endDate.Ticks;
						// The end date's tick count is compared as text against a fixed string,
						// not as a number. A smaller result throws with the message that selects
						// the first error text in the catch block.
						if(string.Compare(Convert.ToString(ticks), GE.A(67657)) < 0){
							throw new Exception(GE.A(4749));
						}
					}
					// Always written, even when no end date was computed.
					writer.WriteElementString(GE.A(61614), Convert.ToString(endDate.Ticks));

					writer.WriteEndElement();
					
					writer.WriteEndDocument();

					result = stringWriter.ToString();
				}
			}
			catch(Exception e){
				// The catch block starts a fresh writer, so any partial output from the first
				// writer is discarded.
				stringWriter = new StringWriter();
				writer = new XmlTextWriter(stringWriter);
				writer.Formatting = System.Xml.Formatting.Indented;
				writer.WriteProcessingInstruction(GE.A(2041), GE.A(2048)); 
				writer.WriteComment(GE.A(66873));
				writer.WriteStartElement(GE.A(61984));
				writer.WriteElementString(GE.A(61350), GE.A(61672));
				writer.WriteElementString(GE.A(61375), GE.A(63407));
				writer.WriteElementString(GE.A(54498), "");
				writer.WriteElementString(GE.A(61438), "");
				// An exception carrying this message, as thrown at the end-date check, gets one
				// text; any other exception gets the other.
				if(e.Message == GE.A(4749)){
					writer.WriteElementString(GE.A(59168), GE.A(67694));
				}
				else{
					writer.WriteElementString(GE.A(59168), GE.A(67809));
				}
				
				writer.WriteElementString(GE.A(61486), GE.A(25098));
				writer.WriteElementString(GE.A(61509), GE.A(25098));
				writer.WriteElementString(GE.A(61646), GE.A(25098));
				writer.WriteEndElement();
				writer.WriteEndDocument();
				result = stringWriter.ToString();
			}
			
			return result;
		}

		/// <summary>
		/// Converts string to date. Produces DateTime.MaxValue in case of invalid value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="yearsValid"></param>
		/// <returns></returns>
		private static DateTime A(string value, int yearsValid)
		{
			// Stays MaxValue when the value is not numeric or the sum goes past the DateTime
			// range. The builder reads MaxValue as no computed end date.
			DateTime result = DateTime.MaxValue;
			
			try{
				DateTime start = new DateTime(Convert.ToInt64(value));

				// Years are counted as 365 days each, with no leap days, so 3 years adds 1095
				// days.
				result = start.Add(new TimeSpan(yearsValid * 365, 0, 0, 0));
			}
			catch{}
			
			return result;
		}

		private static byte[] DecodeBytes(byte[] data)
		{
			// The first byte is the XOR key, and the second byte XORed with it gives the output
			// length. For example, a key of 5 with a second byte of 7 gives length 2. The input
			// must hold at least length plus two bytes, or indexing throws.
			byte length = (byte)(data[1] ^ data[0]);
			byte[] result = new byte[length];
			for(int i = 0; i < length; i++){
				result[i] = (byte)(data[i + 2] ^ data[0]);
			}
			return result;
		}


		/// <summary>
		/// Each field starts as an empty string, so elements missing from the license compare as
		/// empty rather than null.
		/// </summary>
		private class LicenseInfo
		{
			public string Owner = "";
			public string Email = "";
			public string Company = "";
			public string Text = "";
			public string Type = "";
			public string CustomType = "";
			public string StartDate = "";
			public string EndDate = "";
			public string NumDays = "";
			public string Period = "";
			public string Code = "";
			public string CodeDate = "";
			public string SupportLink = "";
			public string PurchaseLink = "";
			public string SupportEmail = "";
			public string SoftwareLogin = "";
			public string IssueDate = "";
			
			public LicenseInfo(){}
			
			/// <summary>
			/// Validates main license parameters.
			/// </summary>
			/// <returns></returns>
			public bool IsValid()
			{
				// Only Type is checked; every other field may be empty.
				bool valid = true;


				// Ensure that license type property is not empty.
				if(this.Type.Length <= 0){
					valid = false;
				}


				return valid;
			}
		}

		/// <summary>
		/// Its IsValid requires non-empty Key, Owner and Type; Id is not checked.
		/// </summary>
		private class LicenseEntry
		{
			public string Id = "";
			public string Key = "";
			public string Owner = "";
			public string Type = "";
			
			public LicenseEntry(){}
			
			/// <summary>
			/// Validates main license parameters.
			/// </summary>
			/// <returns></returns>
			public bool IsValid()
			{
				bool valid = true;

				if(this.Key.Length <= 0){
					valid = false;
				}
				if(this.Owner.Length <= 0){
					valid = false;
				}
				if(this.Type.Length <= 0){
					valid = false;
				}


				return valid;
			}
		}
	}
}
