/*
 * Reads contacts from a Workbooks CRM account into a datasource in batches, as organisations,
 * people or both, depending on the deserialised settings. InitializeDatasource parses and checks
 * the settings, GetTotal logs in and counts the records in the selected lists, and repeated
 * AddDatasourceRows calls then fill each batch. Every batch fetches the full lists again and skips
 * the records already examined, which the countTotal field tracks between calls. Rows are built
 * only for records that have both an object reference and a main phone number.
 */
using CloudCTI.Datasource2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using WorkbooksApiApplication;

namespace BrivoRa
{
    public class TDatasourceWorkbooks : TDatasourceBase
    {
        private const string Url = "https://CompanyName.workbooks.com";
        private const string User_Agent = "Chrome/60.0.3112.113";
        /// <summary>
        /// Number of records examined so far across all batches, counting rejected records too, so
        /// the next batch knows how many to skip.
        /// </summary>
        int countTotal = 0;
        /// <summary>
        /// Assigned only in GetTotal, so GetTotal must run before any batch is read.
        /// </summary>
        private WorkbooksApi workbooks;

        /// <summary>
        /// Set by InitializeDatasource; every other method reads it, so that method must run first.
        /// </summary>
        private TWorkbooksDatasourceSettings mSettings;

        //Check if the type of record id selected with Organisations and People options
        protected bool IsPartyTypeSelected(bool aOrganisations, bool aPeople)
        {
            // Returns false only when both flags are false; InitializeDatasource uses this to
            // reject settings that choose neither list.
            if (!aOrganisations && !aPeople)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // aIndex is passed by reference, so the number of rows accepted in this batch reaches
            // the caller.
            return AddDatasourceRowsContacts( ref aIndex, aRequestSize, aTotal, aList);
        }

        /// <summary>
        /// Logs and rethrows when construction throws, so the caller gets the real error.
        /// </summary>
        protected WorkbooksApi Login()
        {
            // These keys are the connection options handed to the WorkbooksApi constructor.
            Dictionary<string, Object> props = new Dictionary<string, Object>();

            props.Add("service", Url);
            props.Add("user_agent", User_Agent);
            props.Add("verify_peer", true);
            // The API key is added only when it is set and not empty.
            if (mSettings.Api_Key != null && mSettings.Api_Key != "")
            {
                props.Add("api_key", mSettings.Api_Key);
            }
            try
            {
                // This local hides the field of the same name; GetTotal stores the returned object
                // in the field.
                WorkbooksApi workbooks = new WorkbooksApi(props);
                FireLogEvent(TDatasourceLogLevelEnum.ddllInfo, "Workbooks: " + workbooks.Service);
                return workbooks;
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.ddllError, "Error while creating the Workbooks API object: " + e.Message + "error" + 4096);
                FireLogEvent(TDatasourceLogLevelEnum.ddllDebug, "Stacktrace: " + e.StackTrace);
                throw;
            }
        }

        protected bool AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                // When aTotal is null, this comparison is false and batching goes on; otherwise it
                // stops once the accepted-row count reaches the total.
                if (aIndex >= aTotal)
                {
                    workbooks.logout();
                    return false;
                }

                // Because countTotal also counts rejected records, this check ends batching once
                // every listed record has been visited, even when some produced no row.
                if (countTotal >= aTotal)
                {
                    workbooks.logout();
                    return false;
                }
                try
                {
                    // Stays 0 when organisations are not selected, so the people offset below
                    // falls back to countTotal alone.
                    int organisationsCount = 0;
                    //if Organisations option is selected then only contact from Organisations will be fetch
                    if (mSettings.Organisations == true)
                    {
                        // Each call fetches the list again and passes over the records that earlier
                        // batches already examined, organisations first.
                        var organisations = workbooks.get("crm/organisations", null, null).getData();
                        organisationsCount = organisations.Length;
                        // For example, with 10 organisations and countTotal at 4, the first 4 are
                        // skipped; at 12, nothing is left here and the people list takes over.
                        foreach (Dictionary<string, Object> c in organisations.Skip(countTotal))
                        {
                            var name = c["name"];
                            var contactObjectId = c["object_ref"];
                            var contactMainPhone = c["main_location[telephone]"];
                            string[] record = ContactRecordFromOrganisations(name, contactObjectId, contactMainPhone);
                            // Counted before the record is checked, so a rejected record is not
                            // examined again in a later batch.
                            countTotal += 1;
                            if (record != null)
                            {
                                aList.Add(record);
                                aIndex += 1;
                                // Breaking here leaves the remaining records for the next call,
                                // which resumes after the last one counted.
                                if (aList.Count >= aRequestSize)
                                {
                                    break;
                                }
                            }

                        }
                    }

                    //if People option is selected then only contact from People will be fetch
                    if (mSettings.People == true && aList.Count < aRequestSize)
                    {
                        // The offset removes the organisations already counted: 10 organisations
                        // and countTotal 12 skip the first 2 people.
                        foreach (Dictionary<string, Object> c in workbooks.get("crm/people", null, null).getData().Skip(countTotal - organisationsCount))
                        {
                            var name = c["name"];
                            var contactFirstName = c["person_first_name"];
                            var contactMiddleName = c["person_middle_name"];
                            var contactLastName = c["person_last_name"];
                            var contactObjectId = c["object_ref"];
                            var contactMainPhone = c["main_location[telephone]"];
                            var contactAltPhone = c["home_location[telephone]"];
                            var contactMobile = c["main_location[mobile]"];
                            string[] record = ContactRecordFromPeople(name, contactFirstName, contactMiddleName, contactLastName, contactObjectId, contactMainPhone, contactAltPhone, contactMobile);
                            countTotal += 1;
                            if (record != null)
                            {
                                aList.Add(record);
                                aIndex += 1;
                                if (aList.Count >= aRequestSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                catch (Exception e)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.ddllDebug, string.Format("Exception while getting records: {0}", e.Message));
                    FireLogEvent(TDatasourceLogLevelEnum.ddllDebug, string.Format("Stacktrace: {0}", e.StackTrace));
                    // Logs out and marks the import failed; returning false also ends batching.
                    workbooks.logout();
                    Failed = true;
                    return false;
                }

                // True asks the caller for another batch; the checks at the top end the run later.
                return true;

            }
            catch (Exception e)
            {
                // Reached for failures outside the fetch, such as logout throwing in the early
                // returns; no logout is attempted on this path.
                FireLogEvent(TDatasourceLogLevelEnum.ddllError, "Exception in AddDatasourceRowsContacts: e=" + e.Message);
                Failed = true;
                return false;
            }

        }

        /// <summary>
        /// Returns a five-column row of object ref, display name, main, home and mobile phone, with
        /// missing values as empty strings, or null when the record can't be used.
        /// </summary>
        protected string[] ContactRecordFromPeople(Object aContactName, Object aContactFirstName, Object aContactMiddleName, Object aContactLastName, Object aObjectRef, Object aContactMainPhone, Object aContactAltPhone, Object aContactMobile)
        {
            try
            {
                string canonicalName;
                if (aContactName != null)
                {
                    canonicalName = aContactName.ToString();
                }
                else
                {

                    canonicalName = "";
                }

                string contactObjectId;
                if (aObjectRef != null)
                {
                    contactObjectId = aObjectRef.ToString();
                }
                else
                {

                    contactObjectId = "";
                }

                string contactMainPhone;
                if (aContactMainPhone != null)
                {
                    contactMainPhone = aContactMainPhone.ToString();
                }
                else
                {
                    contactMainPhone = "";
                }

                string contactAltPhone;
                if (aContactAltPhone != null)
                {
                    contactAltPhone = aContactAltPhone.ToString();
                }
                else
                {
                    contactAltPhone = "";
                }

                string contactMobilePhone;
                if (aContactMobile != null)
                {
                    contactMobilePhone = aContactMobile.ToString();
                }
                else
                {
                    contactMobilePhone = "";
                }


                // Without an object reference or a main phone number, the record gives no row and
                // the caller skips it.
                if (contactObjectId == "" || contactMainPhone == "")
                {
                    return null;
                }

                // Slot 1, the display name, is filled in below.
                string[] row = new string[5] { contactObjectId, null, contactMainPhone, contactAltPhone, contactMobilePhone };

                // A missing name part counts as empty, so the name fallback below still applies.
                string contactLastName = aContactLastName?.ToString() ?? "";
                string contactFirstName = aContactFirstName?.ToString() ?? "";
                string contactMiddleName = aContactMiddleName?.ToString() ?? "";
                // The name is built from its parts when a last name exists: first "Ann", no
                // middle, last "Lee" gives "Ann Lee"; otherwise the name field is used.
                if (contactLastName != "")
                {
                    string newName = contactLastName;
                    if (contactMiddleName != "") { newName = contactMiddleName + " " + newName; }
                    if (contactFirstName != "") { newName = contactFirstName + " " + newName; }
                    row[1] = newName;
                }
                else if (canonicalName != "")
                {
                    row[1] = canonicalName;
                }
                else
                {
                    row[1] = "";
                }
                return row;
            }
            catch (Exception e)
            {
                // Any failure is logged and turned into null, so the caller skips the record
                // instead of failing the batch.
                FireLogEvent(TDatasourceLogLevelEnum.ddllError, e.Message);
                return null;
            }
        }

        protected string[] ContactRecordFromOrganisations(Object aContactName, Object aObjectRef, Object aContactMainPhone)
        {
            try
            {

                // A null value throws here; the catch logs it and returns null, so the record is
                // skipped.
                string contactName = aContactName.ToString();
                string contactObjectId = aObjectRef.ToString();
                string contactMainPhone = aContactMainPhone.ToString();
                if (contactObjectId == "" || contactMainPhone == "")
                {
                    return null;
                }

                // Organisation rows have three columns: object ref, name and main phone.
                return new string[3] { contactObjectId, contactName, contactMainPhone };

            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.ddllError, e.Message);
                return null;
            }
        }

        protected override void CreateDatasourceFields()
        {
            // With People selected, the five-column layout is used whether or not Organisations is
            // also selected; the three-column layout applies only to organisations alone.
            if (mSettings.People == true)
            {
                AddDatasourceField(new TDatasourceField { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.ddfString });
                AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.ddfString });
                AddDatasourceField(new TDatasourceField { Identifier = "Main PhoneNumber", FieldLabel = "Main PhoneNumber", FieldType = TDatasourceFieldTypeEnum.ddfPhoneNumber });
                AddDatasourceField(new TDatasourceField { Identifier = "Home PhoneNumber", FieldLabel = "Home PhoneNumber", FieldType = TDatasourceFieldTypeEnum.ddfPhoneNumber });
                AddDatasourceField(new TDatasourceField { Identifier = "Mobile PhoneNumber", FieldLabel = "Mobile PhoneNumber", FieldType = TDatasourceFieldTypeEnum.ddfPhoneNumber });
            }
            else if (mSettings.Organisations == true)
            {
                AddDatasourceField(new TDatasourceField { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.ddfString });
                AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.ddfString });
                AddDatasourceField(new TDatasourceField { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.ddfPhoneNumber });

            }
        }

        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            // The base setup runs before the settings are parsed.
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            mSettings = JsonConvert.DeserializeObject<TWorkbooksDatasourceSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                // Deserialisation that yields no object stops initialisation here, before any
                // login.
                throw new ArgumentException("Invalid Workbooks settings.");
            }
            else
            {
                if (!IsPartyTypeSelected(mSettings.Organisations, mSettings.People))
                {
                    throw new ArgumentException("No type was found.");
                }
            }
        }


        protected override int? GetTotal()
        {
            // This login gives the connection that every later batch uses and logs out of.
            workbooks = Login();
            int? total = 0;
            if (mSettings.Organisations == true)
            {
                var totalContactsOrg = workbooks.get("crm/organisations", null, null).getData();
                // total starts at 0 and only has lengths added, so it is never null; with both
                // lists selected it is their combined count.
                total += totalContactsOrg.Length;
            }

            if (mSettings.People == true)
            {
                var totalContactsPeople = workbooks.get("crm/people", null, null).getData();

                total += totalContactsPeople.Length;
            }

            return total;

        }
    }

   
}
