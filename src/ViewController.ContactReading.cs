/*
 * Streams an XML export of contacts and contact groups with XmlTextReader, rebuilds each contact
 * as vCard 3.0 text, and loads it into the message table through Aspose.Email's MapiContact
 * parser. The read loop keeps a lastTag string naming the most recent start or end element, so a
 * text node can be routed to the field variable of the element that encloses it. A start element
 * resets per-record state, and an end element produces the output. A closed group appends one
 * small card per member to a .vcf named after the group in the temp folder. A closed contact is
 * written to a temp file, parsed, added as a table row, and the file is deleted again. Exceptions
 * are logged with a code and swallowed, and the loop stops after a contact once stopFlag is 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using AppKit;
using Foundation;
using Aspose.Email;
using System.Timers;
using System.Xml;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;


namespace MsgViewer
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Imports the contacts file at strPath: each contact becomes a table row, and each group's
		/// member cards go to disk only, not to the table.
		/// </summary>
		public void ReadContact(string strPath)
		{
			// The header rename is queued to the main thread, where AppKit views must be changed.
			// The call does not wait, so reading can start before the new headers show.
			BeginInvokeOnMainThread(() =>
							  {
								  ChangeColumnName("Contact Name", "Email");
							  });

			// Ensures a trailing slash, so the folder names appended next form a valid path
			// whatever GetTempPath returns.
			string tmpName = Path.GetTempPath();
			if (tmpName.Substring(tmpName.Length - 1, 1) != "/")
			{
				tmpName = tmpName + "/";
			}

			tmpName = tmpName + @"TalsaTix/OLMViewer/";
			string strTmpFolderPath = tmpName;
			// Fixed scratch file that each contact's card overwrites. It is deleted first so
			// nothing from an earlier run remains.
			string strTmpPath = tmpName + @"tempVcf" + ".vcf";

			if (File.Exists(strTmpPath)) { File.Delete(strTmpPath); }

			// When the file is missing, the method does nothing more than the header rename and
			// the scratch-file cleanup.
			bool existContact = File.Exists(strPath);
			if (existContact)
			{
				try
				{
					try
					{
						// Holds "<name>" after a start element and "</name>" after an end element,
						// so text is only routed while its own element is still open.
						string lastTag = string.Empty;
						// Parallel lists for the current group. Entry i of memberNames and entry i
						// of memberEmails describe the same member.
						List<string> memberNames = new List<string>();
						List<string> memberEmails = new List<string>();

						string groupName = string.Empty;
						string emailDefaultContact = string.Empty;
						string outfirstName = string.Empty;
						string outmiddleName = string.Empty;
						string outlastName = string.Empty;
						string businessTel = string.Empty;
						string businessFax = string.Empty;
						string businessAddress = string.Empty;
						string businessCity = string.Empty;
						string businessState = string.Empty;
						string businessZip = string.Empty;
						string businessCountry = string.Empty;
						string businessDept = string.Empty;
						string businessOrganization = string.Empty;
						string businessHomePage = string.Empty;
						string homeWebPage = string.Empty;
						string otherPhone = string.Empty;
						string mobilePhone = string.Empty;
						string homeTel = string.Empty;
						string homeAddress = string.Empty;
						string homeCity = string.Empty;
						string homeState = string.Empty;
						string homeZip = string.Empty;
						string homeCountry = string.Empty;
						string otherFax = string.Empty;
						string jobTitle = string.Empty;
						string note = string.Empty;
						string anniversary = string.Empty;
						string namePrefixValue = string.Empty;
						string nameSuffix = string.Empty;
						string nickName = string.Empty;
						string birthDay = string.Empty;

						using XmlTextReader reader = new XmlTextReader(strPath);
						// With no resolver, external DTDs or entities referenced by the file are
						// not fetched while reading.
						reader.XmlResolver = null;

						while (reader.Read())
						{
							try
							{
								try
								{
									// Ends the read loop at the first node reported at line
									// position 2 whose name is neither "contacts" nor "groups".
									// For an element that opens at the start of a line,
									// XmlTextReader reports the column after '<', which is 2, so
									// this catches a top-level element other than those two.
									if (reader.Name != "contacts" && reader.Name != "groups" && reader.LinePosition == 2)
									{
										break;
									}
								}
								catch (Exception ee)
								{
									string exe = string.Format("{0} exception caught", ee);
									Log.WriteErrorLog(" " + exe + " in VC.RFS022");
								}

								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
										// A new group clears the member lists and name, so members
										// of the previous group are not written again.
										if (reader.Name == "group")
										{
											memberNames.Clear();
											memberEmails.Clear();
											groupName = string.Empty;
										}
										else if (reader.Name == "contact")
										{
											// Every per-contact field is cleared at each contact
											// start, so a value from the previous contact cannot
											// leak into a contact that lacks that element.
											birthDay = string.Empty;
											anniversary = string.Empty;
											nameSuffix = string.Empty;
											namePrefixValue = string.Empty;
											outfirstName = string.Empty;
											jobTitle = string.Empty;
											outmiddleName = string.Empty;
											outlastName = string.Empty;
											businessAddress = string.Empty;
											businessCity = string.Empty;
											businessCountry = string.Empty;
											businessDept = string.Empty;
											businessFax = string.Empty;
											homeAddress = string.Empty;
											emailDefaultContact = string.Empty;
											note = string.Empty;
											businessOrganization = string.Empty;
											businessState = string.Empty;
											businessTel = string.Empty;
											businessZip = string.Empty;
											businessHomePage = string.Empty;
											homeAddress = string.Empty;
											homeCity = string.Empty;
											homeCountry = string.Empty;
											mobilePhone = string.Empty;
											otherPhone = string.Empty;
											otherFax = string.Empty;
											homeWebPage = string.Empty;
											homeState = string.Empty;
											homeTel = string.Empty;
											homeZip = string.Empty;
											nickName = string.Empty;
										}

										// The member list's start element set lastTag on an
										// earlier Read. When the next element (its first child)
										// arrives, this block consumes the children in one pass
										// instead of through the main loop.
										if (lastTag == "<OPFGroupCopyMemberList>")
										{
											lastTag = string.Empty;

											// Each pass takes one child element as a string. The
											// loop ends when ReadOuterXml returns empty, and a
											// failed pass is logged before the loop tries again.
											while (true)
											{
												try
												{
													// ReadOuterXml returns the current element with its
													// content and moves the reader past it. On a node
													// that is neither an element nor an attribute it
													// returns an empty string.
													string elementXml = reader.ReadOuterXml();
													if (elementXml.Length == 0) { break; }

													// Only children whose markup starts with
													// "<emailAddress" are parsed. Other children are
													// consumed and skipped.
													if (elementXml.IndexOf("<emailAddress", 0, StringComparison.CurrentCulture) == 0)
													{
														try
														{
															string emailTemp = string.Empty;
															string addTemp = elementXml;
															// Walks the markup one entry at a time. Each pass
															// cuts the text from an Address attribute up to the
															// next Type attribute, then drops everything before
															// that Type so the next search finds the following
															// entry.
															while (true)
															{
																int idx = addTemp.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCulture);
																int idx1 = addTemp.IndexOf("OPFContactEmailAddressType", idx + 1, StringComparison.CurrentCulture);
																// Stops when either marker is missing. With idx at
																// -1 the second search starts at 0, but the check
																// still ends the loop.
																if (idx == -1 || idx1 == -1) break;
																string emailTmpName = "";
																emailTemp = addTemp.Substring(idx, idx1 - idx);
																int idx2 = emailTemp.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCulture);
																if (idx2 != -1)
																{
																	// Name part of the example:
																	// `OPFContactEmailAddressName="Ann" ` loses its
																	// prefix, leading quote, trailing space and trailing
																	// quote in that order, leaving Ann. An empty
																	// remainder makes the indexing throw, which ends
																	// this element's parsing in the RFS023 handler.
																	emailTmpName = emailTemp.Substring(idx2, emailTemp.Length - idx2);
																	emailTmpName = emailTmpName.Replace("OPFContactEmailAddressName=", "");
																	if (emailTmpName[0] == '"') { emailTmpName = emailTmpName.Remove(0, 1); }
																	if (emailTmpName[emailTmpName.Length - 1] == ' ') { emailTmpName = emailTmpName.Remove(emailTmpName.Length - 1, 1); }
																	if (emailTmpName[emailTmpName.Length - 1] == '"') { emailTmpName = emailTmpName.Remove(emailTmpName.Length - 1, 1); }
																	emailTemp = emailTemp.Remove(idx2, emailTemp.Length - idx2);
																}
																// memberNames grows for every entry, as memberEmails does, with
																// an empty name where the entry has none, so index i
																// pairs each name with its address.
																memberNames.Add(emailTmpName);
																emailTemp = emailTemp.Replace("OPFContactEmailAddressAddress=", "");

																if (emailTemp[0] == '"') { emailTemp = emailTemp.Remove(0, 1); }
																if (emailTemp[emailTemp.Length - 1] == ' ') { emailTemp = emailTemp.Remove(emailTemp.Length - 1, 1); }
																if (emailTemp[emailTemp.Length - 1] == '"') { emailTemp = emailTemp.Remove(emailTemp.Length - 1, 1); }

																string unTemp = emailTemp;

																memberEmails.Add(unTemp);

																// The 5 skips past the start of the Type marker
																// found at idx1, so the next search cannot match the
																// same entry again.
																addTemp = addTemp.Remove(0, idx1 + 5);
															}
														}
														catch (Exception eo)
														{
															string exo = string.Format("{0} exception caught", eo);
															Log.WriteErrorLog(" " + exo + " in VC.RFS023");
														}
													}
												}
												catch (Exception ee)
												{
													string exe = string.Format("{0} exception caught", ee);
													Log.WriteErrorLog(" " + exe + " in VC.RFS024");
												}
											}
										}

										// Same one-pass consumption as the member list, for the
										// default e-mail element of a contact. Unlike the member
										// loop, a read failure here leaves the loop.
										if (lastTag == "<OPFContactCopyDefaultEmailAddress>")
										{
											lastTag = string.Empty;
											while (true)
											{
												try
												{
													string emailTemp = reader.ReadOuterXml();
													if (emailTemp.Length == 0) { break; }

													// Only "<contactEmailAddress" children are parsed.
													// The result is kept in emailDefaultContact for the
													// contact's EMAIL line.
													if (emailTemp.IndexOf("<contactEmailAddress", 0, StringComparison.CurrentCulture) == 0)
													{
														try
														{
															string conTemp = string.Empty;
															string addTemp = emailTemp;
															while (true)
															{
																int idx = addTemp.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCulture);
																// Here the slice ends at the next attribute whose
																// name starts with OPFContactEmailAddress, so it
																// covers the Address attribute up to whichever such
																// attribute follows.
																int idx1 = addTemp.IndexOf("OPFContactEmailAddress", idx + 1, StringComparison.CurrentCulture);
																if (idx == -1 || idx1 == -1) break;
																string emailTmpName = "";
																conTemp = addTemp.Substring(idx, idx1 - idx);
																int idx2 = conTemp.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCulture);
																if (idx2 != -1)
																{
																	emailTmpName = conTemp.Substring(idx2, conTemp.Length - idx2);
																	emailTmpName = emailTmpName.Replace("OPFContactEmailAddressName=", "");
																	if (emailTmpName[0] == '"') { emailTmpName = emailTmpName.Remove(0, 1); }
																	if (emailTmpName[emailTmpName.Length - 1] == ' ') { emailTmpName = emailTmpName.Remove(emailTmpName.Length - 1, 1); }
																	if (emailTmpName[emailTmpName.Length - 1] == '"') { emailTmpName = emailTmpName.Remove(emailTmpName.Length - 1, 1); }
																	conTemp = conTemp.Remove(idx2, conTemp.Length - idx2);
																}
																conTemp = conTemp.Replace("OPFContactEmailAddressAddress=", "");

																if (conTemp[0] == '"') { conTemp = conTemp.Remove(0, 1); }
																if (conTemp[conTemp.Length - 1] == ' ') { conTemp = conTemp.Remove(conTemp.Length - 1, 1); }
																if (conTemp[conTemp.Length - 1] == '"') { conTemp = conTemp.Remove(conTemp.Length - 1, 1); }

																string unTemp = string.Empty;
																if (emailTmpName.Length > 0)
																{
																	unTemp = unTemp + emailTmpName + " " + "<" + conTemp + ">";
																}
																else
																{
																	unTemp = unTemp + conTemp;
																}

																// Each parsed entry overwrites the value, so the
																// last entry in the element is the one used.
																emailDefaultContact = unTemp;
																addTemp = addTemp.Remove(0, idx1 + 5);
															}
														}
														catch (Exception eq)
														{
															string exq = string.Format("{0} exception caught", eq);
															Log.WriteErrorLog(" " + exq + " in VC.RFS025");
														}
													}
												}
												catch (Exception er)
												{
													string exr = string.Format("{0} exception caught", er);
													Log.WriteErrorLog(" " + exr + " in VC.RFS026");
													// Leaves the consume loop after a failed read, so
													// the main loop resumes from wherever the reader
													// stopped.
													break;
												}
											}
										}

										// Also runs after a consume loop. There reader.Name is the
										// node where ReadOuterXml stopped, not the list element.
										lastTag = "<" + reader.Name + ">";
										break;

									case XmlNodeType.Text:
										// A text node belongs to the element named by lastTag.
										// Text that follows an end element finds a "</...>" value,
										// which no branch matches, so it is ignored.
										if (lastTag == "<OPFGroupCopyDisplayName>")
										{
											groupName = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyFirstName>")
										{
											outfirstName = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyMiddleName>")
										{
											outmiddleName = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyLastName>")
										{
											outlastName = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyNotesPlain>")
										{
											note = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessCity>")
										{
											businessCity = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessCountry>")
										{
											businessCountry = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessState>")
										{
											businessState = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessStreetAddress>")
										{
											businessAddress = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessZip>")
										{
											businessZip = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessDepartment>")
										{
											businessDept = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessHomePage>")
										{
											businessHomePage = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessFax>")
										{
											businessFax = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessPhone>")
										{
											businessTel = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessCompany>")
										{
											businessOrganization = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomeCity>")
										{
											homeCity = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomeCountry>")
										{
											homeCountry = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomeState>")
										{
											homeState = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomeStreetAddress>")
										{
											homeAddress = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomeZip>")
										{
											homeZip = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomeWebPage>")
										{
											homeWebPage = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyHomePhone>")
										{

											homeTel = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyOtherPhone>")
										{
											otherPhone = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyOtherFax>")
										{
											otherFax = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyCellPhone>")
										{
											mobilePhone = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyTitle>")
										{
											// The Title element fills the name prefix, used in the
											// N and FN lines. BusinessTitle further down fills the
											// job title for the TITLE line.
											namePrefixValue = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyAnniversary>")
										{
											anniversary = reader.Value;
										}
										else if (lastTag == "<OPFContactCopySetNameSuffix>")
										{
											nameSuffix = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBirthday>")
										{
											birthDay = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyNickName>")
										{
											nickName = reader.Value;
										}
										else if (lastTag == "<OPFContactCopyBusinessTitle>")
										{
											jobTitle = reader.Value;
										}
										break;

									// Closing a group or contact element is what emits its cards,
									// so output happens only once all of its child fields have
									// been read.
									case XmlNodeType.EndElement:
										try
										{
											if (reader.Name == "group")
											{
												try
												{
													// Replaces characters that cannot appear in a file
													// name, or that would split the path, with '_'.
													// Example: "Team: A/B" becomes "Team_ A_B", giving
													// Team_ A_B.vcf.
													groupName = groupName.Replace(':', '_');
													groupName = groupName.Replace('*', '_');
													groupName = groupName.Replace('?', '_');
													groupName = groupName.Replace('>', '_');
													groupName = groupName.Replace('<', '_');
													groupName = groupName.Replace('|', '_');
													groupName = groupName.Replace('"', '_');
													groupName = groupName.Replace('\\', '_');
													groupName = groupName.Replace('/', '_');
													groupName = groupName.Replace('\t', '_');
													groupName = groupName.Replace('\n', '_');
												}
												catch (Exception ee)
												{
													string exe = string.Format("{0} exception caught", ee);
													Log.WriteErrorLog(" " + exe + " in VC.RFS034");
												}

												string groupVcfPath = string.Empty;
												// Built from GetTempPath directly rather than the
												// normalised folder above. All members of the group
												// go into this one file.
												groupVcfPath = Path.GetTempPath() + "/TalsaTix/OLMViewer/" + groupName + ".vcf";

												// Loops over memberEmails, and memberNames is
												// indexed with the same i, which relies on both
												// lists having grown together.
												for (int i = 0; i < memberEmails.Count; i++)
												{
													try
													{
														string memberVcf = "BEGIN:VCARD";
														memberVcf += "\n";
														memberVcf += "VERSION:3.0";
														memberVcf += "\n";
														memberVcf += "N:";
														memberVcf += memberNames[i];
														memberVcf += "\n";
														memberVcf += "FN:";
														memberVcf += memberNames[i];
														memberVcf += "\n";

														if (memberEmails[i].Length > 0)
														{
															memberVcf += "EMAIL;TYPE=PREF,INTERNET:";
															memberVcf += memberEmails[i];
															memberVcf += "\n";
														}

														memberVcf += "END:VCARD";
														memberVcf += "\n";
														memberVcf += "\n";
														// AppendAllText creates the file when absent and
														// appends otherwise. A file left by an earlier run,
														// or a second group with the same cleaned name,
														// therefore gains more cards.
														File.AppendAllText(groupVcfPath, memberVcf);
													}
													catch (Exception ed)
													{
														string exd = string.Format("{0} exception caught", ed);
														Log.WriteErrorLog(" " + exd + " in VC.RFS036");
													}
												}
											}

											else if (reader.Name == "contact")
											{
												// Copies taken under new names for the card text.
												// The address parts are not copied; they are edited
												// in place below and reset at the next contact
												// start.
												string namePrefixFinal = namePrefixValue;
												string firstNameFinal = outfirstName;
												string middleNameFinal = outmiddleName;
												string suffix = nameSuffix;
												string emailDisplayFinal = emailDefaultContact;

												string organization = businessOrganization;
												string businessTitle = jobTitle;
												string businessPhone = businessTel;
												string businessUrl = businessHomePage;
												string nickNameFinal = nickName;
												string noteText = note;
												string anniversaryVCF = anniversary;
												string birthDayVCF = birthDay;

												string contactVCF = "BEGIN:VCARD";
												contactVCF += "\n";
												contactVCF += "VERSION:3.0";
												contactVCF += "\n";

												// N is written only when some name part is set, in
												// the order last;first;middle;prefix;suffix.
												// Example: last Lee, first Ann gives N:Lee;Ann;;;
												if (outlastName.Length > 0 || firstNameFinal.Length > 0 || middleNameFinal.Length > 0 || namePrefixFinal.Length > 0 || suffix.Length > 0)
												{
													contactVCF += "N:";
													contactVCF += outlastName; contactVCF += ";"; contactVCF += firstNameFinal;
													contactVCF += ";"; contactVCF += middleNameFinal; contactVCF += ";"; contactVCF += namePrefixFinal;
													contactVCF += ";"; contactVCF += suffix;
													contactVCF += "\n";
												}

												// FN is always written and joins all five parts with
												// single spaces, so empty parts leave extra spaces.
												// Example: " Ann  Lee " for the case above.
												contactVCF += "FN:";
												contactVCF += namePrefixFinal; contactVCF += " "; contactVCF += firstNameFinal; contactVCF += " "; contactVCF += middleNameFinal;
												contactVCF += " "; contactVCF += outlastName; contactVCF += " "; contactVCF += suffix;
												contactVCF += "\n";

												// The department is written only as the second ORG
												// component, so it is dropped when no company is
												// set.
												if (organization.Length > 0)
												{
													contactVCF += "ORG:"; contactVCF += organization;
													if (businessDept.Length > 0) { contactVCF += ";"; contactVCF += businessDept; }
													contactVCF += "\n";
												}

												if (businessTitle.Length > 0) { contactVCF += "TITLE:"; contactVCF += businessTitle; contactVCF += "\n"; }
												if (businessPhone.Length > 0) { contactVCF += "TEL;WORK;VOICE:"; contactVCF += businessPhone; contactVCF += "\n"; }
												if (businessFax.Length > 0) { contactVCF += "TEL;WORK;FAX:"; contactVCF += businessFax; contactVCF += "\n"; }
												if (homeTel.Length > 0) { contactVCF += "TEL;HOME;VOICE:"; contactVCF += homeTel; contactVCF += "\n"; }
												if (mobilePhone.Length > 0) { contactVCF += "TEL;CELL;VOICE:"; contactVCF += mobilePhone; contactVCF += "\n"; }
												if (otherPhone.Length > 0) { contactVCF += "TEL;VOICE:"; contactVCF += otherPhone; contactVCF += "\n"; }
												if (otherFax.Length > 0) { contactVCF += "TEL;FAX:"; contactVCF += otherFax; contactVCF += "\n"; }

												if (businessCity.Length > 0 || businessAddress.Length > 0 || businessZip.Length > 0 || businessCountry.Length > 0)
												{
													try
													{
														// A raw newline would end the property line inside
														// the card, so multi-line address parts are
														// flattened to spaces first.
														businessAddress = businessAddress.Replace("\n", " ");
														businessCity = businessCity.Replace("\n", " ");
														businessZip = businessZip.Replace("\n", " ");
														businessState = businessState.Replace("\n", " ");
														businessCountry = businessCountry.Replace("\n", " ");
													}
													catch (Exception ef)
													{
														string exf = string.Format("{0} exception caught", ef);
														Log.WriteErrorLog(" " + exf + " in VC.RFS040");
													}

													// The ":;" and ";" give empty PO box and extended
													// parts before street;city;state;zip;country.
													// Example: ADR;WORK;PREF:;;1 Main St;Town;;12345;US;
													contactVCF += "ADR;WORK;PREF:;";
													contactVCF += ";";
													contactVCF += businessAddress;
													contactVCF += ";";
													contactVCF += businessCity;
													contactVCF += ";";
													contactVCF += businessState;
													contactVCF += ";";
													contactVCF += businessZip;
													contactVCF += ";";
													contactVCF += businessCountry;
													contactVCF += ";";
													contactVCF += "\n";
												}

												// A home address is written when any of its parts
												// is set. The business check above includes the
												// street but not the state.
												if (homeAddress.Length > 0 || homeCity.Length > 0 || homeState.Length > 0 || homeZip.Length > 0 || homeCountry.Length > 0)
												{
													try
													{
														homeAddress = homeAddress.Replace("\n", " ");
														homeCity = homeCity.Replace("\n", " ");
														homeZip = homeZip.Replace("\n", " ");
														homeState = homeState.Replace("\n", " ");
														homeCountry = homeCountry.Replace("\n", " ");
													}
													catch (Exception eg)
													{
														string exg = string.Format("{0} exception caught", eg);
														Log.WriteErrorLog(" " + exg + " in VC.RFS041");
													}
													// Same layout as the work address, without PREF.
													contactVCF += "ADR;HOME:;";
													contactVCF += ";";
													contactVCF += homeAddress;
													contactVCF += ";";
													contactVCF += homeCity;
													contactVCF += ";";
													contactVCF += homeState;
													contactVCF += ";";
													contactVCF += homeZip;
													contactVCF += ";";
													contactVCF += homeCountry;
													contactVCF += ";";
													contactVCF += "\n";
												}

												if (businessUrl.Length > 0) { contactVCF += "URL;WORK:"; contactVCF += businessUrl; contactVCF += "\n"; }
												if (homeWebPage.Length > 0) { contactVCF += "URL;HOME:"; contactVCF += homeWebPage; contactVCF += "\n"; }
												if (nickNameFinal.Length > 0) { contactVCF += "NICKNAME:"; contactVCF += nickNameFinal; contactVCF += "\n"; }
												if (emailDisplayFinal.Length > 0) { contactVCF += "EMAIL;TYPE=PREF,INTERNET:"; contactVCF += emailDisplayFinal; contactVCF += "\n"; }
												// Notes of two characters or fewer are not written.
												if (noteText.Length > 2)
												{
													// CRLF is replaced before LF, so each CRLF becomes
													// one literal \n escape. Reversed, the CR would
													// remain in front of the escape.
													noteText = noteText.Replace("\r\n", @"\n"); noteText = noteText.Replace("\n", @"\n");
													contactVCF += "NOTE:";
													contactVCF += noteText; contactVCF += "\n";
												}
												if (anniversaryVCF.Length > 0) { contactVCF += "X-ANNIVERSARY:"; contactVCF += anniversaryVCF; contactVCF += "\n"; }
												if (birthDayVCF.Length > 0) { contactVCF += "BDAY:"; contactVCF += birthDayVCF; contactVCF += "\n"; }

												// REV is written with an empty value, and END closes
												// the card.
												contactVCF += "REV:"; contactVCF += "\n";
												contactVCF += "END:VCARD";
												contactVCF += "\n";
												StreamWriter sw = null;
												try
												{
													// The card is written twice: first to the fixed
													// scratch path, then to a file named after the first
													// name. The second copy is the one parsed below.
													sw = new StreamWriter(strTmpPath);
													sw.Write(contactVCF);
													// This is the Write(format, arg) overload. The
													// format "\n" has no placeholder, so it writes one
													// extra newline and the 1 is not used.
													sw.Write("\n", 1);
													sw.Close();
													string contactVcfPath = strTmpFolderPath;
													contactVcfPath += "/";
													// Contacts with the same first name share this file
													// name, which is why it is deleted before writing
													// and again after parsing. Slashes are replaced so
													// the name stays inside the folder.
													contactVcfPath += firstNameFinal.Replace('/', '_').Replace('\\', '_');
													contactVcfPath += ".vcf";
													if (File.Exists(contactVcfPath)) { File.Delete(contactVcfPath); }
													StreamWriter swMain = new StreamWriter(contactVcfPath);
													swMain.Write(contactVCF);
													swMain.Write("\n", 1);
													swMain.Close();
													if (File.Exists(contactVcfPath))
													{
														string hasAttachment = "false";
														// Aspose parses the written card as UTF-8. A parse
														// failure is caught by the RFS043 handler, so that
														// contact gets no row.
														Aspose.Email.Mapi.MapiContact contact = Aspose.Email.Mapi.MapiContact.FromVCard(contactVcfPath, System.Text.Encoding.UTF8);
														if (contact.Attachments.Count > 0)
														{
															hasAttachment = "true";
														}

														string name = "";
														// Both the displayed name and e-mail come from the
														// parsed MapiContact rather than from the fields
														// read above. Missing values become empty strings.
														if (contact.NameInfo.DisplayName != null && contact.NameInfo.DisplayName.Length > 0)
														{
															name = contact.NameInfo.DisplayName;
														}
														else
														{
															name = "";
														}

														string email = "";
														if (contact.ElectronicAddresses.Email1 != null && contact.ElectronicAddresses.Email1.EmailAddress != null && contact.ElectronicAddresses.Email1.EmailAddress.Length > 0)
														{
															email = contact.ElectronicAddresses.Email1.EmailAddress;
														}
														else
														{
															email = "";
														}

														// The row keeps the parsed MapiContact, with the
														// attachment flag as the text "true" or "false".
														// curMsgCount counts rows added by this import.
														tableDataSourceObj.TableList.Add(new Table(hasAttachment, name, email, " ", " ", " ", 2, null, contact, null));
														curMsgCount++;

														// The refresh and the footer update are queued to
														// the main thread as two calls and are not awaited.
														BeginInvokeOnMainThread(() =>
																		  {
																			  RefreshTable();
																		  });

														BeginInvokeOnMainThread(() =>
																		  {
																			  UpdateLoadingCountFooterLabel();
																		  });

														File.Delete(contactVcfPath);

														// stopFlag is only checked after a contact row is
														// added. A group, or a contact that failed, does not
														// check it.
														if (stopFlag == 1)
														{
															reader.Close();
															return;
														}
													}
												}
												catch (Exception eh)
												{
													// Closes the scratch writer in case the failure
													// happened before its own Close.
													sw?.Close(); string exh = string.Format("{0} exception caught", eh);
													Log.WriteErrorLog(" " + exh + " in VC.RFS043");
												}
											}
										}
										catch (Exception ei)
										{
											string exi = string.Format("{0} exception caught", ei);
											Log.WriteErrorLog(" " + exi + " in VC.RFS097");
											// This break leaves the switch, skipping the lastTag
											// update below, and reading continues with the next
											// node.
											break;
										}
										lastTag = "</" + reader.Name + ">";
										break;
								}
							}
							catch (Exception ek)
							{
								string exk = string.Format("{0} exception caught", ek);
								Log.WriteErrorLog(" " + exk + " in VC.RFS098");
								// A failure outside the switch's own handlers ends the whole
								// import. Rows added so far stay in the table.
								break;
							}
						}
						// Closing here releases the file at the normal end. The using declaration
						// disposes the reader again when the enclosing block exits.
						reader.Close();
					}
					catch (Exception ej)
					{
						// Catches failures from opening the reader or from setup outside the read
						// loop; they are logged and the method returns normally.
						string exj = string.Format("{0} exception caught", ej);
						Log.WriteErrorLog(" " + exj + " in VC.RFS099");
					}
				}
				catch (Exception el)
				{
					string exl = string.Format("{0} exception caught", el);
					Log.WriteErrorLog(" " + exl + " in VC.RFS100");
				}
			}

		}
	}
}
