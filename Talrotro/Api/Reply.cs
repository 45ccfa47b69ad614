/*
 * Holds one reply to a request: its request id, an optional API-level error, an incomplete flag
 * and a link to the request, plus virtual data accessors that throw in this class unless
 * overridden. RequestReplyIntegrityCheck compares the securities and fields returned by
 * GetSecurityDataItems with those of the request and throws ApplicationException on a mismatch.
 * ToDataSet turns the same items into a DataSet: it builds a Securities table and one or more
 * field tables shaped from the first security, fills them with one of three Populate methods
 * chosen by request type and layout, names them uniquely and links each to Securities by a
 * relation. On a base Reply with no error, GetSecurityDataItems throws, so ToDataSet yields its
 * error table instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Data;

namespace Talrotro.Api
{
    /// <summary>
    /// Encapsulates a reply returned by one or multiple subscriptions for a given Request
    /// </summary>
    public class Reply : ICloneable
    {
        /// <summary>
        /// Id of the request this reply answers; the public parameterless constructor leaves it at
        /// 0, and the internal RequestID property can change it later.
        /// </summary>
        private Int64 _requestID;
        /// <summary>
        /// Set only through SetIncomplete and read through IsIncomplete; this class never reads it
        /// itself.
        /// </summary>
        private bool _isIncomplete;
        /// <summary>
        /// Null means no API-level error; a non-null value makes RequestReplyIntegrityCheck skip
        /// all checks and makes ToDataSet return only an Error table built from it.
        /// </summary>
        internal ReplyError _replyError;
        /// <summary>
        /// Source of the Request property; when null, Request is null, the integrity check returns
        /// at once and ToDataSet names the DataSet "Unknown" and treats the reply as
        /// RequestForStatic.
        /// </summary>
        internal RequestContainer _requestContainer;
        internal ReplyType _replyType;

        /// <summary>
        /// Starts a reply with no error and no request container; the incomplete flag and reply
        /// type stay at their defaults.
        /// </summary>
        internal Reply(Int64 requestID) { _replyError = null; _requestID = requestID; }
        /// <summary>
        /// Copy constructor used by Clone; it assigns the error and request-container references
        /// directly, so the copy shares those objects with the source rather than holding new ones.
        /// </summary>
        internal Reply(Reply obj) { _requestID = obj._requestID; _replyError = obj._replyError; _requestContainer = obj._requestContainer; _isIncomplete = obj._isIncomplete; _replyType = obj._replyType; }

        internal Int64 RequestID
        {
            get { return _requestID; }
            set { _requestID = value; }
        }

        /// <summary>
        /// Public constructor for a reply with no id, no error and no request container, so Request
        /// returns null and ToDataSet falls back to the "Unknown" name.
        /// </summary>
        public Reply() { _replyError = null; }

        [CLSCompliant(false)]
        public ReplyType ReplyType { get { return _replyType; } }

        public ReplyError ReplyError { get { return _replyError; } }

        /// <summary>
        /// Null-safe path to the request through the container; every request-dependent step in
        /// this class goes through this property.
        /// </summary>
        public Request Request { get { if (_requestContainer == null) return null; return _requestContainer.Request; } }

        public bool IsIncomplete { get { return _isIncomplete; } }

        /// <summary>
        /// In this class every call throws; only a reply type that overrides the indexer can return
        /// a SecurityDataItem.
        /// </summary>
        public virtual SecurityDataItem this[Talrotro.Api.DataTypes.Security security, Talrotro.Api.DataTypes.Field field]
        { get { throw (new Exception("SecurityDataItem Indexer is not applicable for this reply!")); } }

        /// <summary>
        /// Throws here for every security and field; an overriding reply type supplies the data
        /// points.
        /// </summary>
        public virtual DataPointsCollection GetValue(Talrotro.Api.DataTypes.Security security, Talrotro.Api.DataTypes.Field field)
        { throw (new Exception("GetValue is not applicable for this reply!")); }

        internal virtual RawData GetRawData()
        { throw (new Exception("GetRawData is not applicable for this reply!")); }

        /// <summary>
        /// Throws unless a reply type overrides it; nothing in this class calls it.
        /// </summary>
        [CLSCompliant(false)]
        public virtual BaseTickReply GetBaseTickReply()
        { throw (new Exception("GetBaseTickReply is not applicable for this reply!")); }

        /// <summary>
        /// Only way in this class to change the incomplete flag that IsIncomplete reports.
        /// </summary>
        internal void SetIncomplete(bool isIncomplete)
        {
            _isIncomplete = isIncomplete;
        }

        /// <summary>
        /// Central source of data for both RequestReplyIntegrityCheck and ToDataSet; because it
        /// throws here, both need an override that returns the securities in reply order to do any
        /// work.
        /// </summary>
        public virtual SecuritiesDataCollection GetSecurityDataItems()
        { throw (new Exception("GetSecurityDataItems is not applicable for this reply!")); }

        /// <summary>
        /// Throws here; an overriding reply type looks up one security and field.
        /// </summary>
        public virtual SecurityDataItem GetSecurityDataItem(Talrotro.Api.DataTypes.Security security, Talrotro.Api.DataTypes.Field field)
        { throw (new Exception("GetSecurityDataItem is not applicable for this reply!")); }

        /// <summary>
        /// Passes null so the private overload fetches the items through GetSecurityDataItems
        /// instead of using a caller-supplied collection.
        /// </summary>
        internal void RequestReplyIntegrityCheck()
        {
            RequestReplyIntegrityCheck(null);
        }

        /// <summary>
        /// Throws ApplicationException at the first mismatch between request and reply and returns
        /// silently when everything matches; the checks run in a fixed order of securities, then
        /// fields, then intraday bucket sizes.
        /// </summary>
        private void RequestReplyIntegrityCheck(SecuritiesDataCollection secsData)
        {
            // With an API-level error there is no security data to check, and without a request
            // there is nothing to compare against.
            if (this.ReplyError != null || this.Request == null)
            {
                return;
            }
            // ByDelta replies skip every check below.
            if (this.Request.SubscriptionMode == SubscriptionMode.ByDelta)
            {
                return;
            }
            SecuritiesDataCollection sdc;
            if (secsData == null)
            {
                sdc = this.GetSecurityDataItems();
            }
            else
            {
                sdc = secsData;
            }
            // Only in ByRequest mode must the reply carry exactly the requested securities in the
            // same order; for example a request for [A, B] answered with [B, A] fails at position
            // 0 with both names in the message.
            if (this.Request.SubscriptionMode == SubscriptionMode.ByRequest)
            {
                if (this.Request.Securities.Count != sdc.Count)
                {
                    string message = String.Format("Number of securites in request {0} not equal to number of securites in reply {1}. SubscriptionMode is {2}", this.Request.Securities.Count, sdc.Count, this.Request.SubscriptionMode);
                    throw new System.ApplicationException(message);
                }
                for (int i = 0; i < this.Request.Securities.Count; i++)
                {
                    if (this.Request.Securities[i].CompareTo(sdc[i].Security) != 0)
                    {
                        string message = String.Format("Security {0} at position {1} in request is not equal to Security {2} at position {3} in reply.",
                            this.Request.Securities[i], i, sdc[i].Security, i);
                        throw new ApplicationException(message);
                    }
                }
            }
            // Field layout is checked only on the first security in the reply, against the
            // request's field count and then field by field in order; other securities' fields are
            // not compared here.
            if (sdc[0].FieldsData.Count != this.Request.Fields.Count)
            {
                string message = String.Format("Number of fields in request {0} not equal to number of fields in reply {1}. SubscriptionMode is {2}", this.Request.Fields.Count, sdc[0].FieldsData.Count, this.Request.SubscriptionMode);
                throw new System.ApplicationException(message);
            }
            for (int i = 0; i < this.Request.Fields.Count; i++)
            {
                if (sdc[0].FieldsData[i].Field.CompareTo(this.Request.Fields[i]) != 0)
                {
                    string message = String.Format("Field {0} at position {1} in request is not equal to Field {2} at position {3} in reply.",
                        this.Request.Fields[i], i, sdc[0].FieldsData[i].Field, i);
                    throw new ApplicationException(message);
                }
            }
            // For intraday bars each field carries one AspectFieldItem per aspect, and
            // PopulateIntradayBarsDataTables writes all aspects of a field into the same rows by
            // point index, so the bucket sizes must agree.
            if (this.Request.GetRequestType() == RequestType.RequestForIntradayBars)
            {
                foreach (SecurityDataItem sdi in sdc)
                {
                    foreach (AspectFieldDataItem afdi in sdi.FieldsData)
                    {
                        //For Intradaybars, there is no difference in the construction of the Request and processing of Reply between bucket per interval and one aggregate bucket
                        if (afdi.AspectFieldItems != null)
                        {
                            // Reference count comes from the first aspect item and is 0 when that
                            // item has no data points; every other item with non-null DataPoints
                            // must match it.
                            int refCount = 0;
                            if (afdi.AspectFieldItems[0].DataPoints != null)
                                refCount = afdi.AspectFieldItems[0].DataPoints.Count;
                            foreach (AspectFieldItem afi in afdi.AspectFieldItems)
                            {
                                // For example a first aspect with 10 points and a second with 9
                                // throws here naming the security, field mnemonic, aspect and both
                                // counts; an item with null DataPoints is not compared.
                                if (afi.DataPoints != null && afi.DataPoints.Count != refCount)
                                {
                                    //unbalanced buckets
                                    string message = String.Format("Unbalanced buckets returned for Security: {0} Field: {1}. AspectField: {2} Count: {3} correct count is {4}", sdi.Security, afdi.Field.Mnemonic, afi.AspectField, afi.DataPoints.Count, refCount);
                                    throw new ApplicationException(message);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default conversion: static fields share one combined table and columns are strongly
        /// typed.
        /// </summary>
        public DataSet ToDataSet()
        {
            return ToDataSet(false, true);
        }

        /// <summary>
        /// Builds the whole DataSet inside one try block: schema first from the first security's
        /// fields, then rows, then table names, then relations. Any exception in that block is
        /// caught and the partly built set is replaced by a single Error table with code -1 and the
        /// exception text, so callers inspect an "Error" table rather than catching.
        /// </summary>
        public DataSet ToDataSet(bool singleTablePerStaticField, bool stronglyType)
        {
            // DataSet is named after the request id, or "Unknown" when the reply has no request.
            string resultSetName;
            if (Request != null)
            {
                resultSetName = Request.RequestId.ToString();
            }
            else resultSetName = "Unknown";
            DataSet resultDataSet = new DataSet(resultSetName);
            try
            {
                if (ReplyError != null)
                {
                    //This implies an API level error because broker managed errors (like SecurityError and FieldError) would be qualified and available with the SecurityData
                    DataTable errorDataTable = CreateErrorDataTable((int)ReplyError.Code, ReplyError.DisplayName, ReplyError.Description);
                    resultDataSet.Tables.Add(errorDataTable);
                    return resultDataSet;
                }
                // Everything below indexes sdcol[0], so the schema for all tables is taken from
                // the first security in the reply.
                SecuritiesDataCollection sdcol = GetSecurityDataItems();
                DataTable securitiesDataTable = CreateSecuritiesDataTable();
                // Holds the field tables in an order the Populate methods and SetupDataRelations
                // rely on: in combined mode slot 0 is the combined table (or null) followed by
                // bulk tables in field order; in single-table mode and for intraday bars there is
                // one table per field, at that field's index.
                ArrayList vecDataTables = new ArrayList();
                // Counts every field visited, bulk or not, so when a bulk field is reached it
                // equals that field's index in FieldsData, which CreateBulkDataTable uses as
                // fldIdx.
                int numTables = 0;
                RequestType requestType;
                // Without a request the reply is handled as RequestForStatic.
                if (Request != null)
                {
                    requestType = Request.GetRequestType();
                }
                else requestType = RequestType.RequestForStatic;
                if (requestType == RequestType.RequestForIntradayBars)
                {
                    //RequestForIntradayBars implies the singleTablePerField option
                    singleTablePerStaticField = true;
                    // Intraday bars get one table per field, each with one column per aspect,
                    // built from the first security's AspectFieldDataItems.
                    foreach (AspectFieldDataItem fdi in sdcol[0].FieldsData)
                    {
                        vecDataTables.Add(CreateIntradayBarsDataTable(fdi, stronglyType));
                    }
                }
                else
                {
                    if (requestType == RequestType.RequestForIntradayRaw)
                    {
                        //RequestForIntradayRaw also implies the singleTablePerField option
                        singleTablePerStaticField = true;
                    }
                    //PrimaryTable is static fields table
                    //cannot use vecDataTables.Add (null) as [0] needs to be added before [1]
                    //sdcol[0] is the first Security in the SecurityCollection - it is being used to full advantage here to create the schema/structure
                    if (!singleTablePerStaticField)
                    {
                        // Reserves slot 0 for the combined static table so bulk tables start at
                        // slot 1 as PopulateCombinedDataTables expects; the slot stays null if
                        // every field turns out to be bulk.
                        vecDataTables.Add(null);
                    }
                    foreach (FieldDataItem fdi in sdcol[0].FieldsData)
                    {
                        // Bulk fields always get their own table, whatever the layout option,
                        // because their rows and columns come from nested data points.
                        if (fdi.Field.IsBulkData)
                        {
                            DataTable bulkDataTable = CreateBulkDataTable(resultDataSet, sdcol, numTables);
                            if (bulkDataTable == null)
                            {
                                throw new ApplicationException("Unable to construct bulk schema for " + fdi.Field);
                            }
                            vecDataTables.Add(bulkDataTable);
                        }
                        else if (singleTablePerStaticField)
                        {
                            vecDataTables.Add(CreateSingleFieldDataTable(fdi, requestType, stronglyType));
                        }
                        else
                        {
                            // Combined table is created lazily on the first non-bulk field, then
                            // each further non-bulk field only appends a column to it.
                            if (vecDataTables[0] == null)
                            {
                                vecDataTables[0] = CreateCombinedFieldsDataTable();
                            }
                            AppendFieldColumnToFieldsDataTable((DataTable)vecDataTables[0], fdi, requestType, stronglyType);
                        }
                        numTables++;
                    }
                }
                // Population path is chosen after the schema is complete: intraday bars, combined
                // static table, or one table per field (also used for intraday raw).
                if (requestType == RequestType.RequestForIntradayBars)
                {
                    PopulateIntradayBarsDataTables(sdcol, securitiesDataTable, vecDataTables);
                }
                else if (!singleTablePerStaticField)
                {
                    PopulateCombinedDataTables(sdcol, securitiesDataTable, vecDataTables);
                }
                else
                {
                    PopulateSingleFieldDataTables(sdcol, securitiesDataTable, vecDataTables);
                }
                // Securities is added first so that field tables renamed below cannot take its
                // name, and SetupDataRelations finds it by the name "Securities".
                resultDataSet.Tables.Add(securitiesDataTable);
                foreach (DataTable dt in vecDataTables)
                {
                    if (dt == null)
                    {
                        continue;
                    }
                    // Names are made unique against tables already in the set, case-insensitively;
                    // for example with "Securities" and "PX_LAST" present a second "PX_LAST" table
                    // becomes "PX_LAST-1".
                    dt.TableName = DeriveUniqueName(resultDataSet.Tables, dt.TableName);
                    resultDataSet.Tables.Add(dt);
                }
                // Relations are added last because they need every table, with its final name,
                // already in the DataSet.
                SetupDataRelations(resultDataSet, singleTablePerStaticField, securitiesDataTable, vecDataTables);
            }
            catch (Exception e)
            {
                //Clear constraints and relations to eliminate dependencies among DataTables and there an exception while clearing the whole set
                foreach (DataTable dt in resultDataSet.Tables)
                {
                    // Constraints are removed before the tables so that relation constraints tying
                    // tables together cannot block clearing the collection.
                    dt.Constraints.Clear();
                }
                resultDataSet.Relations.Clear();
                resultDataSet.Tables.Clear();
                // Error table uses code -1 and the full exception text, including stack trace, as
                // its description.
                DataTable errorDataTable = CreateErrorDataTable(-1, "Error encountered processing this Reply.", e.ToString());
                resultDataSet.Tables.Add(errorDataTable);
            }
            return resultDataSet;
        }

        //Only called for non error DataSets
        private void SetupDataRelations(DataSet resultDataSet, bool singleTablePerStaticField, DataTable securitiesDataTable, ArrayList vecDataTables)
        {
            // Tracks the position in vecDataTables including null slots, so position 0 in combined
            // mode is recognised even when earlier slots are skipped.
            int numTables = 0;
            foreach (DataTable dt in vecDataTables)
            {
                if (dt == null)
                {
                    numTables++;
                    continue;
                }
                string relationName;
                // Combined static table gets the fixed relation name "Static Fields"; every other
                // table is named after its field's description.
                if (!singleTablePerStaticField && numTables == 0)
                {
                    relationName = "Static Fields";
                }
                else
                {
                    // Strips a "-n" suffix that DeriveUniqueName may have added to the table name
                    // so the field can be looked up by mnemonic; a missing entry in
                    // MarketDataAdapter.FieldTable raises an exception that ToDataSet's catch
                    // turns into the Error table.
                    string name = DeriveMnemonicFromName(dt.TableName);
                    relationName = MarketDataAdapter.FieldTable[name].Description;
                    relationName = DeriveUniqueName(resultDataSet.Relations, relationName);
                }
                // Parent is the Securities.Security column and child is the field table's Security
                // column, so each security row leads to its field rows.
                DataRelation relation = new DataRelation(
                    relationName,
                    resultDataSet.Tables["Securities"].Columns["Security"],
                    dt.Columns["Security"]);
                try
                {
                    // Adding the relation also creates its constraints by default, which fails
                    // when the existing rows violate them.
                    resultDataSet.Relations.Add(relation);
                }
                catch (ArgumentException)
                {
                    // Relations already added in earlier iterations are removed too, so the set
                    // ends with either all relations or none.
                    foreach (DataTable ddt in resultDataSet.Tables)
                    {
                        ddt.Constraints.Clear();
                    }
                    resultDataSet.Relations.Clear();
                    return;
                }
                numTables++;
            }
        }

        /// <summary>
        /// Builds a one-row table named "Error" with Code, DisplayText and Description columns;
        /// ToDataSet returns it as the only table for both API-level reply errors and exceptions
        /// during conversion.
        /// </summary>
        private DataTable CreateErrorDataTable(int code, string displayText, string description)
        {
            DataTable errorDataTable = new DataTable("Error");
            errorDataTable.Columns.Add(new DataColumn("Code", typeof(System.Int32)));
            errorDataTable.Columns.Add(new DataColumn("DisplayText", typeof(System.String)));
            errorDataTable.Columns.Add(new DataColumn("Description", typeof(System.String)));
            DataRow errorRow = errorDataTable.NewRow();
            errorRow["Code"] = code;
            errorRow["DisplayText"] = displayText;
            errorRow["Description"] = description;
            errorDataTable.Rows.Add(errorRow);
            return errorDataTable;
        }

        /// <summary>
        /// Parent table of every relation, holding one row per security item in reply order.
        /// </summary>
        private DataTable CreateSecuritiesDataTable()
        {
            DataTable securitiesDataTable = new DataTable("Securities");
            securitiesDataTable.Columns.Add(new DataColumn("Security", typeof(System.String)));
            return securitiesDataTable;
        }

        /// <summary>
        /// Combined static table starts with Security at column 0 and Date at column 1; field
        /// columns are appended from column 2, and PopulateCombinedDataTables writes the n-th
        /// non-bulk field to column n + 2.
        /// </summary>
        private DataTable CreateCombinedFieldsDataTable()
        {
            DataTable fieldsTable = new DataTable("Fields");
            fieldsTable.Columns.Add(new DataColumn("Security", typeof(System.String)));
            fieldsTable.Columns.Add(new DataColumn("Date", typeof(System.DateTime)));                //First Column - Date
            return fieldsTable;
        }

        /// <summary>
        /// One table per field, named by its mnemonic, with the field value always at column 2
        /// where PopulateSingleFieldDataTables writes it.
        /// </summary>
        private DataTable CreateSingleFieldDataTable(FieldDataItem fdi, RequestType requestType, bool stronglyType)
        {
            DataTable fdt = new DataTable(fdi.Field.Mnemonic);
            fdt.Columns.Add(new DataColumn("Security", typeof(System.String)));
            fdt.Columns.Add(new DataColumn("Date", typeof(System.DateTime)));                //First Column - Date
            AppendFieldColumnToFieldsDataTable(fdt, fdi, requestType, stronglyType);
            return fdt;
        }

        /// <summary>
        /// Table for one intraday-bar field; the k-th aspect item becomes column k + 2, matching
        /// the columnIndex used by PopulateIntradayBarsDataTables.
        /// </summary>
        private DataTable CreateIntradayBarsDataTable(AspectFieldDataItem aspectFieldDataItem, bool stronglyType)
        {
            DataTable aspectFieldDataTable = new DataTable(aspectFieldDataItem.Field.Mnemonic);
            //First Column - Security
            aspectFieldDataTable.Columns.Add(new DataColumn("Security", typeof(System.String)));
            //Second Column - Date
            aspectFieldDataTable.Columns.Add(new DataColumn("Date", typeof(System.DateTime)));               
            foreach (AspectFieldItem afi in aspectFieldDataItem.AspectFieldItems)
            {
                // Column names come from the aspect enum name and are made unique within the
                // table, so a repeated aspect gets a "-1" style suffix.
                string columnName = DeriveUniqueName(aspectFieldDataTable.Columns, afi.AspectField.ToString());
                if (stronglyType)
                {
                    // When strongly typed, the time aspect becomes a DateTime column and every
                    // other aspect a Double; otherwise all aspect columns are strings.
                    if (afi.AspectField == AspectField.AspectTime)
                    {
                        aspectFieldDataTable.Columns.Add(new DataColumn(columnName, typeof(System.DateTime)));
                    }
                    else
                    {
                        aspectFieldDataTable.Columns.Add(new DataColumn(columnName, typeof(System.Double)));
                    }
                }
                else
                {
                    aspectFieldDataTable.Columns.Add(new DataColumn(columnName, typeof(System.String)));
                }
            }
            return aspectFieldDataTable;
        }

        /// <summary>
        /// Table for the bulk field at index fldIdx, named by its mnemonic; its value columns are
        /// derived from the first security whose data for that field yields a layout. When no
        /// security does, the table gets a single Error column instead, so a table is returned in
        /// every case.
        /// </summary>
        private DataTable CreateBulkDataTable(DataSet resultDataSet, SecuritiesDataCollection sdcol, int fldIdx)
        {
            DataTable dt = null;
            dt = new DataTable(sdcol[0].FieldsData[fldIdx].Field.Mnemonic);
            dt.Columns.Add(new DataColumn("Security", typeof(System.String)));
            foreach (SecurityDataItem sdi in sdcol)
            {
                // Securities are tried in order; one with empty or error data returns false and
                // the next is tried.
                if (ConstructBulkDataTableByInspection(dt as DataTable, sdi.FieldsData[fldIdx].DataPoints))
                {
                    return dt;
                }
            }
            dt.Columns.Add(new DataColumn("Error", typeof(System.String)));
            return dt;
        }

        /// <summary>
        /// Picks the column type for one field and appends it under a name unique within the table.
        /// When strongly typed: a real-time field named TIME (any case) gets DateTime and other
        /// real-time fields Double; for static requests character fields get String and the rest
        /// Double; other request types get String. Without strong typing every field column is a
        /// String.
        /// </summary>
        private void AppendFieldColumnToFieldsDataTable(DataTable fieldsDataTable, FieldDataItem fdi, RequestType requestType, bool stronglyType)
        {
            Type columnType;
            if (stronglyType)
            {
                if (fdi.Field.IsRealTime)
                {
                    if (String.Compare(fdi.Field.Mnemonic, "TIME", true) == 0)
                    {
                        columnType = typeof(System.DateTime);
                    }
                    else
                    {
                        //intraday ticks may also be accessed as a RequestForStatic
                        columnType = typeof(System.Double);
                    }
                }
                //BulkData fields do not go throug this code path - they use a dedicated BulkData dataTable
                else if (requestType == RequestType.RequestForStatic)
                {
                    if (fdi.Field.DataType == FieldDataType.CharValue)
                    {
                        columnType = typeof(System.String);
                    }
                    else
                    {
                        columnType = typeof(System.Double);
                    }
                }
                else
                {
                    columnType = typeof(System.String);
                }
            }
            else
            {
                columnType = typeof(System.String);
            }
            // Repeated mnemonics in one table get numbered suffixes, for example a second
            // "PX_LAST" column becomes "PX_LAST-1".
            string columnName = DeriveUniqueName(fieldsDataTable.Columns, fdi.Field.Mnemonic);
            fieldsDataTable.Columns.Add(new DataColumn(columnName, columnType));
        }

        /// <summary>
        /// Counts existing entries, by their ToString (which gives the name of a table, column or
        /// relation), that equal name or are name followed by a hyphen and only digits, both
        /// case-insensitively, and appends that count as a suffix. For example with "PX_LAST" and
        /// "PX_LAST-1" present, the count is 2 and the result is "PX_LAST-2"; with no match, or
        /// with a null collection or empty name, the name is returned unchanged.
        /// </summary>
        private string DeriveUniqueName(System.Collections.ICollection col, string name)
        {
            if(col == null)
                return name;
            int len = name.Length;
            if (len == 0) return name;
            int max = 0;        //hyphen name suffix starts at 1 (less inital clash of a similarly named table)
            foreach (object o in col)
            {
                string existingName = o.ToString();
                int matchlen = existingName.Length;
                // Entries shorter than the name cannot match; longer ones must start with the
                // name, compared case-insensitively.
                if (matchlen >= len)
                {
                    string namepart = existingName.Substring(0, len);
                    if (String.Compare(namepart, name, true) == 0)
                    {
                        // An exact match counts once; a longer entry counts only if at least one
                        // character follows the hyphen and all of those are digits, so "PX_LASTX"
                        // or "PX_LAST-A" are ignored.
                        if (matchlen == len)
                        {
                            max++;
                            continue;
                        }
                        else if (matchlen > (len + 1))
                        {
                            //hyphen
                            string hyphennum = existingName.Substring(len, matchlen - len);
                            if (hyphennum.Substring(0, 1) == "-")
                            {
                                hyphennum = hyphennum.Substring(1, hyphennum.Length - 1);
                                bool numeric = true;
                                foreach (char c in hyphennum)
                                {
                                    if (c < '0' || c > '9')
                                    {
                                        numeric = false;
                                        break;
                                    }
                                }
                                if (numeric)
                                {
                                    max++;
                                }
                            }
                        }
                    }
                }
            }
            if (max == 0) return name;
            return name + "-" + max.ToString();
        }

        /// <summary>
        /// Reverses DeriveUniqueName's suffix: splits at the first hyphen and drops it and the rest
        /// only when what follows is all digits. For example "PX_LAST-2" gives "PX_LAST", while a
        /// name with no hyphen, a trailing hyphen or a non-digit part after the first hyphen is
        /// returned unchanged.
        /// </summary>
        private string DeriveMnemonicFromName(string name)
        {
            if (name == null || name.Length < 1) return name;
            int index = name.IndexOf("-", 0);
            if (index < 0 || index == name.Length - 1) return name;
            string hyphennum = name.Substring(index + 1);
            bool numeric = true;
            foreach (char c in hyphennum)
            {
                if (c < '0' || c > '9')
                {
                    numeric = false;
                    break;
                }
            }
            if (!numeric) return name;
            return name.Substring(0, index);
        }

        /// <summary>
        /// Adds value columns to a bulk table from the first data point of one security and reports
        /// whether a layout was found. An empty collection or an error as first point gives false;
        /// a first point without children gives one "Column1"; otherwise each child becomes a
        /// string column, for example three children give Column1 to Column3 after Security.
        /// </summary>
        private bool ConstructBulkDataTableByInspection(DataTable dt, DataPointsCollection points)
        {
            if (points.Count == 0 || points[0].IsError)      //error in bulk data
                return false;
            if (!(points[0].HasChildren))    //check incase the first bulk element has errors
            {
                dt.Columns.Add(new DataColumn("Column1", typeof(System.String)));
                return true;
            }
            int colNum = 0;
            foreach (DataPoint dp in points[0].DataPoints)
            {
                // An error among the first point's children ends the inspection with false;
                // columns added for earlier children stay in the table.
                if (dp.IsError)     //error in bulk data
                    return false;
                dt.Columns.Add(new DataColumn(String.Concat("Column", ++colNum), typeof(System.String)));
            }
            return true;
        }

        /// <summary>
        /// Fills the Securities table, the combined static table at slot 0 and the bulk tables
        /// after it, one security at a time. In the combined table the i-th point of every non-bulk
        /// field of a security lands in the same row, offset by the rows already used by earlier
        /// securities.
        /// </summary>
        private void PopulateCombinedDataTables(SecuritiesDataCollection sdcol, DataTable securitiesDataTable, ArrayList vecDataTables)
        {
            // BeginLoadData suspends notifications, index maintenance and constraints on each
            // table until the matching EndLoadData at the end of this method.
            securitiesDataTable.BeginLoadData();
            foreach (DataTable dt in vecDataTables)
            {
                if (dt != null)
                {
                    dt.BeginLoadData();
                }
            }
            int numSecs = 0;
            // Row in the combined table where the current security's rows start; it grows by the
            // number of rows each security used.
            int numRows = 0;
            int numRowsPerSec = 0;
            foreach (SecurityDataItem sdi in sdcol)
            {
                DataRow securityRow = securitiesDataTable.NewRow();
                securityRow["Security"] = sdi.Security.Name;
                securitiesDataTable.Rows.Add(securityRow);
                int numFields = 0;
                int numBulkFields = 0;
                numRowsPerSec = 0;
                foreach (FieldDataItem fdi in sdi.FieldsData)
                {
                    if (fdi.Field.IsBulkData)
                    {
                        // Bulk tables follow the combined table's slot 0, so the n-th bulk field
                        // of a security goes to slot n + 1 and is transposed row by row there.
                        TransposeBulkPoints((DataTable)vecDataTables[numBulkFields + 1], sdi.Security.Name, fdi.DataPoints);
                        numBulkFields++;
                        continue;
                    }
                    int numPoints = 0;
                    DataRow fieldsRow;
                    DataTable fieldsDataTable = vecDataTables[0] as DataTable;
                    foreach (DataPoint point in fdi.DataPoints)
                    {
                        // First non-bulk field creates one row per point; later fields reuse those
                        // rows by index.
                        if (numFields == 0)
                        {
                            fieldsRow = fieldsDataTable.NewRow();
                            numRowsPerSec++;
                            fieldsRow["Security"] = sdi.Security.Name;
                            fieldsDataTable.Rows.Add(fieldsRow);
                        }
                        // Example: a security whose first field has 3 points and second has 5
                        // fills rows 0 to 2 from the first field, and the second field adds rows 3
                        // and 4, so this security uses 5 rows and the next starts at row 5.
                        int rowIndex = numRows + numPoints;       //Need to fill values in for correct row
                        for (int i = fieldsDataTable.Rows.Count; i <= rowIndex; i++)
                        {
                            fieldsRow = fieldsDataTable.NewRow();
                            numRowsPerSec++;
                            fieldsRow["Security"] = sdi.Security.Name;
                            fieldsDataTable.Rows.Add(fieldsRow);
                        }
                        fieldsRow = fieldsDataTable.Rows[rowIndex];
                        if (point != null)
                        {
                            // Date is overwritten by every field written to the row, so it holds
                            // the time of the last field's point at that index.
                            fieldsRow["Date"] = point.Time;
                            if (point.IsError)
                            {
                                // Error points show the error's display name in a string column
                                // and NaN in a Double column; a column of any other type is left
                                // empty.
                                if (fieldsDataTable.Columns[numFields + 2].DataType == typeof(String))
                                {
                                    fieldsRow[fieldsDataTable.Columns[numFields + 2]] = point.ReplyError.DisplayName;
                                }
                                else if (fieldsDataTable.Columns[numFields + 2].DataType == typeof(Double))
                                {
                                    fieldsRow[fieldsDataTable.Columns[numFields + 2]] = Double.NaN;
                                }
                            }
                            else if (point.HasChildren)
                            {
                                // Points with children are flattened to "<v1><v2>..." for a string
                                // column; a Double column receives NaN instead.
                                string pointValues = null;
                                foreach (DataPoint valuePoint in point.DataPoints)
                                {
                                    pointValues += '<' + valuePoint.ToString() + '>';
                                }
                                if (fieldsDataTable.Columns[numFields + 2].DataType == typeof(String))
                                {
                                    fieldsRow[fieldsDataTable.Columns[numFields + 2]] = pointValues;
                                }
                                else if (fieldsDataTable.Columns[numFields + 2].DataType == typeof(Double))
                                {
                                    fieldsRow[fieldsDataTable.Columns[numFields + 2]] = Double.NaN;
                                }
                            }
                            else
                            {
                                //If Static fields are hurled into one single table data-tables and if 
                                // any field has string return values and other real values then two different fields
                                //would not be able to be hurled into the same column.
                                if (fieldsDataTable.Columns[numFields + 2].DataType == typeof(Double))
                                {
                                    Double result;
                                    // Parsing uses NumberStyles.Any and the current culture
                                    // because the null provider selects it; text that does not
                                    // parse becomes NaN rather than failing the row.
                                    if (Double.TryParse(point.Value.ToString(), NumberStyles.Any, null, out result))
                                    {
                                        fieldsRow[fieldsDataTable.Columns[numFields + 2]] = result;
                                    }
                                    else
                                    {
                                        //Cannot Parse - No Access
                                        fieldsRow[fieldsDataTable.Columns[numFields + 2]] = Double.NaN;
                                    }
                                }
                                else
                                {
                                    fieldsRow[fieldsDataTable.Columns[numFields + 2]] = point.Value;
                                }
                            }
                        }
                        numPoints++;
                    }
                    numFields++;
                }
                numRows += numRowsPerSec;
                numSecs++;
            }
            securitiesDataTable.EndLoadData();
            foreach (DataTable dt in vecDataTables)
            {
                if (dt != null)
                {
                    dt.EndLoadData();
                }
            }
        }

        /// <summary>
        /// Fills one table per field, taken from vecDataTables by the field's index so bulk and
        /// non-bulk fields share one counter. Every point, including a null one, adds its own row
        /// with the security name, and the value always goes to column 2.
        /// </summary>
        private void PopulateSingleFieldDataTables(SecuritiesDataCollection sdcol, DataTable securitiesDataTable, ArrayList vecDataTables)
        {
            securitiesDataTable.BeginLoadData();
            foreach (DataTable dt in vecDataTables)
            {
                dt.BeginLoadData();
            }
            int numSecs = 0;
            foreach (SecurityDataItem sdi in sdcol)
            {
                DataRow securityRow = securitiesDataTable.NewRow();
                securityRow["Security"] = sdi.Security.Name;
                securitiesDataTable.Rows.Add(securityRow);
                int numFields = 0;
                foreach (FieldDataItem fdi in sdi.FieldsData)
                {
                    if (fdi.Field.IsBulkData)
                    {
                        // Bulk fields are transposed into their own table at the same field index
                        // and then counted like any other field.
                        TransposeBulkPoints((DataTable)vecDataTables[numFields], sdi.Security.Name, fdi.DataPoints);
                        numFields++;
                        continue;
                    }
                    int numPoints = 0;
                    DataRow fieldsRow;
                    DataTable fieldsDataTable = vecDataTables[numFields] as DataTable;
                    foreach (DataPoint point in fdi.DataPoints)
                    {
                        fieldsRow = fieldsDataTable.NewRow();
                        fieldsRow["Security"] = sdi.Security.Name;
                        fieldsDataTable.Rows.Add(fieldsRow);
                        int rowIndex = numPoints;       //Need to fill values in for correct row
                        if (point != null)
                        {
                            fieldsRow["Date"] = point.Time;
                            // Error points become the error display name in a string column and
                            // NaN in a Double column.
                            if (point.IsError)
                            {
                                if (fieldsDataTable.Columns[2].DataType == typeof(String))
                                {
                                    fieldsRow[fieldsDataTable.Columns[2]] = point.ReplyError.DisplayName;
                                }
                                else if (fieldsDataTable.Columns[2].DataType == typeof(Double))
                                {
                                    fieldsRow[fieldsDataTable.Columns[2]] = Double.NaN;
                                }
                            }
                            else if (point.HasChildren)
                            {
                                // Points with children are joined as "<v1><v2>..." in a string
                                // column or become NaN in a Double column.
                                string pointValues = null;
                                foreach (DataPoint valuePoint in point.DataPoints)
                                {
                                    pointValues += '<' + valuePoint.ToString() + '>';
                                }
                                if (fieldsDataTable.Columns[2].DataType == typeof(String))
                                {
                                    fieldsRow[fieldsDataTable.Columns[2]] = pointValues;
                                }
                                else if (fieldsDataTable.Columns[2].DataType == typeof(Double))
                                {
                                    fieldsRow[fieldsDataTable.Columns[2]] = Double.NaN;
                                }
                            }
                            else
                            {
                                //Must also be able to handle real-time intra-day tick fields here
                                if (fieldsDataTable.Columns[2].DataType == typeof(Double))
                                {
                                    Double result;
                                    // Same parsing as in the combined table: any number style
                                    // under the current culture, NaN when the text does not parse.
                                    if (Double.TryParse(point.Value.ToString(), NumberStyles.Any, null, out result))
                                    {
                                        fieldsRow[fieldsDataTable.Columns[2]] = result;
                                    }
                                    else
                                    {
                                        //Cannot Parse - No Access
                                        fieldsRow[fieldsDataTable.Columns[2]] = Double.NaN;
                                    }
                                }
                                else
                                {
                                    fieldsRow[fieldsDataTable.Columns[2]] = point.Value;
                                }
                            }
                        }
                        numPoints++;
                    }
                    numFields++;
                }
                numSecs++;
            }
            securitiesDataTable.EndLoadData();
            foreach (DataTable dt in vecDataTables)
            {
                if (dt != null)
                {
                    dt.EndLoadData();
                }
            }
        }

        /// <summary>
        /// Fills one table per intraday-bar field, taken by field index. Within a field the first
        /// aspect item adds one row per bar and each later aspect writes its points into those same
        /// rows at its own column, so row r holds every aspect of bar r. Later aspects are expected
        /// to have no more points than the first; RequestReplyIntegrityCheck rejects replies whose
        /// non-null bucket counts differ.
        /// </summary>
        private void PopulateIntradayBarsDataTables(SecuritiesDataCollection sdcol, DataTable securitiesDataTable, ArrayList intradayDataTables)
        {
            securitiesDataTable.BeginLoadData();
            foreach (DataTable dt in intradayDataTables)
            {
                dt.BeginLoadData();
            }
            int numSecs = 0;
            foreach (SecurityDataItem sdi in sdcol)
            {
                DataRow securityRow = securitiesDataTable.NewRow();
                securityRow["Security"] = sdi.Security.Name;
                securitiesDataTable.Rows.Add(securityRow);
                int numFields = 0;
                foreach (AspectFieldDataItem afdi in sdi.FieldsData)
                {
                    int numAspectFields = 0;
                    DataTable intradayDataTable = intradayDataTables[numFields] as DataTable;
                    //numRows is if it is possible that the table has a row already (occurs with multiple bucket request)
                    //All intraday bars within an aspectfieldDataItem should have the same amount of data points, 
                    //otherwise it is difficult to construct a table
                    int numRows = intradayDataTable.Rows.Count;
                    foreach (AspectFieldItem afi in afdi.AspectFieldItems)
                    {
                        int numPoints = 0;
                        DataRow dataRow;
                        foreach (DataPoint point in afi.DataPoints)
                        {
                            if (numAspectFields == 0)
                            {
                                dataRow = intradayDataTable.NewRow();
                                dataRow["Security"] = sdi.Security.Name;
                                intradayDataTable.Rows.Add(dataRow);
                            }
                            int rowIndex = numRows + numPoints;       //Need to fill values in for correct row
                            for (int i = intradayDataTable.Rows.Count; i < rowIndex; i++)
                            {
                                dataRow = intradayDataTable.NewRow();
                                dataRow["Security"] = sdi.Security.Name;
                                intradayDataTable.Rows.Add(dataRow);
                            }
                            dataRow = intradayDataTable.Rows[rowIndex];
                            if (point != null)
                            {
                                // Aspect columns start after Security and Date, so the k-th aspect
                                // item is written to column k + 2.
                                int columnIndex = numAspectFields + 2;  //Need to fill values in for correct column
                                dataRow["Date"] = point.Time;
                                // Error points give the error display name in a string column and
                                // NaN in a Double column; other column types, such as the DateTime
                                // time aspect, are left empty.
                                if (point.IsError)
                                {
                                    if (intradayDataTable.Columns[columnIndex].DataType == typeof(String))
                                    {
                                        dataRow[intradayDataTable.Columns[columnIndex]] = point.ReplyError.DisplayName;
                                    }
                                    else if (intradayDataTable.Columns[columnIndex].DataType == typeof(Double))
                                    {
                                        dataRow[intradayDataTable.Columns[columnIndex]] = Double.NaN;
                                    }
                                }
                                else if (intradayDataTable.Columns[columnIndex].DataType == typeof(Double))
                                {
                                    Double result;
                                    // Double columns parse the value as text under the current
                                    // culture and fall back to NaN; string and DateTime columns
                                    // receive the raw value.
                                    if (Double.TryParse(point.Value.ToString(), NumberStyles.Any, null, out result))
                                    {
                                        dataRow[intradayDataTable.Columns[columnIndex]] = result;
                                    }
                                    else
                                    {
                                        //Cannot Parse
                                        dataRow[intradayDataTable.Columns[columnIndex]] = Double.NaN;
                                    }
                                }
                                else
                                {
                                    dataRow[intradayDataTable.Columns[columnIndex]] = point.Value;
                                }
                            }
                            numPoints++;
                        }
                        numAspectFields++;
                    }
                    numFields++;
                }
                numSecs++;
            }
            securitiesDataTable.EndLoadData();
            foreach (DataTable dt in intradayDataTables)
            {
                dt.EndLoadData();
            }
        }

        /// <summary>
        /// Turns nested bulk points into table rows: a point with children is recursed into, and a
        /// collection of leaf points becomes one row whose column n holds the n-th leaf, column 0
        /// being Security. For example two row points with three leaves each recurse twice and
        /// produce two rows with Column1 to Column3 filled.
        /// </summary>
        private void TransposeBulkPoints(DataTable bulkDataTable, string secName, DataPointsCollection dpc)
        {
            int colNum = 0;
            DataRow dr = null;
            foreach (DataPoint point in dpc)
            {
                // Position of the point within its own collection, counted for error points too,
                // which also makes it the target column index.
                colNum++;
                if (!point.IsError)
                {
                    if (point.HasChildren)
                    {
                        TransposeBulkPoints(bulkDataTable, secName, point.DataPoints);
                    }
                    else
                    {
                        // First leaf in a collection starts a new row; later leaves in the same
                        // collection fill that row.
                        if (colNum == 1)	//Means if this is the first point. Transpose all info to a new row
                        {
                            dr = bulkDataTable.NewRow();
                            dr["Security"] = secName;
                        }
                        //colNum is incremented for every point - count of points is the colCount + 1 because table has Security as the first column
                        dr[colNum] = point.Value;
                        // Row is added only when the last point of the collection has been
                        // written, so a partly filled row is never added.
                        if (colNum == dpc.Count)	//Add the row only after all columns are populated
                        {
                            bulkDataTable.Rows.Add(dr);
                        }
                    }
                }
                else
                {
                    // Error point adds its own row at once, filling every column after Security
                    // with the ReplyError object.
                    dr = bulkDataTable.NewRow();
                    dr["Security"] = secName;
                    for (int i = 1; i < dr.ItemArray.Length; i++)
                    {
                        dr[i] = point.ReplyError;
                    }
                    bulkDataTable.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Creates a copy of this Reply
        /// </summary>
        public virtual object Clone()
        {
            // Result is always a plain Reply carrying only the fields copied by the copy
            // constructor, unless an overriding Clone returns a richer type.
            return new Reply(this);
        }
    }
}
