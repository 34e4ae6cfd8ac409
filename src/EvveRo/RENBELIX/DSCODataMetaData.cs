/*
 * Reads an OData service's metadata into a GenericRoot: it requests the connection's URL, reads
 * the whole body, and picks a parser by the response's Content-Type. An XML answer is read as
 * CSDL: every EntityType becomes a table under its namespace-qualified name in a scratch root,
 * base-type fields are appended, and then each EntitySet (all of them, or only the one named) is
 * put into the caller's root with its type's fields and key flags. Any other answer is read as a
 * JSON service document that yields table names without fields. Progress text and the cancellation
 * token live in shared static state on Default, and cancellation or an error ends the work and
 * returns the root as far as it got.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Holds only static members; each call is given the root to fill and returns it.
    /// </summary>
    class DSCODataMetaData : BaseMetaData
    {
        /// <summary>
        /// authInfo and scheme go to ConnectOdata together with root.ConnString, and tableName
        /// narrows only the XML path to one entity set. The method does not throw: any exception,
        /// including the OperationCanceledException from the token checks, is swallowed and the
        /// root is returned as filled so far.
        /// </summary>
        internal static GenericRoot GetODataMetaData(string authInfo, string scheme, GenericRoot root, string tableName = "")
        {
            DSControlMetaData odata = new DSControlMetaData();

            try
            {
                
                HttpWebRequest req = odata.ConnectOdata(root.ConnString, authInfo, scheme);
                Default.cancelToken.Token.ThrowIfCancellationRequested();

               

                // Mono's GetResponse can wait on work queued to the window's thread: the request runs on the thread
                // pool while this thread goes on handling its messages.
                var response = System.Threading.Tasks.Task.Run(() => req.GetResponse());
                while (!response.Wait(10)) Application.DoEvents();
                using (HttpWebResponse res = (HttpWebResponse)response.Result)
                {
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                    using (StreamReader stream = new StreamReader(res.GetResponseStream()))
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                        // The whole body is read into memory first, since both parsers take a
                        // string.
                        string obj = stream.ReadToEnd();

                        // A Content-Type such as 'application/xml' or 'text/xml; charset=utf-8'
                        // takes the XML branch and 'application/json' takes the JSON branch. A
                        // response without that header makes the indexer return null, and the call
                        // on it throws into the outer catch.
                        if (res.Headers["Content-Type"].ToString().ToUpper().Contains("XML"))
                        {
                            root = GetXmlMetadata(root, odata, obj, tableName);
                        }
                        else
                        {
                            root = GetJsonMetadata(root, odata, obj);
                        }

                        // Build the select command line
                        root = BuildSelectCommandLine(root, "");
                    }
                }
            }
            catch (Exception) { }
            return root;
        }
        /// <summary>
        /// Each entry of the service document's value list becomes a table with an empty field
        /// list, so this path gives no column or key information.
        /// </summary>
        private static GenericRoot GetJsonMetadata(GenericRoot root, DSControlMetaData odata, string objText)
        {
            var jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            var objRoot = jss.Deserialize<ODataV4Root>(objText);
            foreach (Value value in objRoot.value)
            {
                // Names starting with 'PX_' are left out, and the test is case-sensitive.
                if (!value.name.StartsWith("PX_"))
                {
                    DsTable table = new DsTable
                    {
                        name = value.name,
                        fields = new List<DsField>()
                    };
                    WriteTaskInfo(table);

                    // Break the processing if cancellation requested
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        return root;
                    }

                    // Dictionary.Add throws on a name already in root; nothing here catches it, so
                    // it reaches the caller's catch, and the tables added before it stay in root.
                    root.tables.Add(table.name, table);

                }
            }

            return root;
        }

        /// <summary>
        /// Makes two passes over the document: first every EntityType goes into the scratch root
        /// rootEntityType, then EntitySet elements go into the caller's root, each set taking its
        /// type's fields. Errors are logged with the position counters instead of being thrown.
        /// </summary>
        private static GenericRoot GetXmlMetadata(GenericRoot root, DSControlMetaData odata, string objText, string tableName ="")
        {
            // The counters only feed the error log: countEntitys runs across both passes and
            // countFields restarts for each element, so '3 7' in the log means the third element
            // read and its seventh child node.
            int countEntitys = 0, countFields = 0;
            try
            {
                //odata MetaData from Xml   
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(objText);

                GenericRoot rootEntityType = new GenericRoot();
                List<DsTable> lsEntityTypesBase = new List<DsTable>();
                foreach (XmlNode node in doc.GetElementsByTagName("EntityType"))
                {
                    // Every entity type is read, also for one table: its set may use a type of
                    // another name, which may rest on a base type.
                    {
                        countEntitys = countEntitys + 1;
                        countFields = 0;
                        // The key is qualified by the parent Schema's Namespace, e.g. Name
                        // 'Customer' under Namespace 'Shop' gives 'Shop.Customer', which is the
                        // form that BaseType and EntitySet's EntityType use. A missing Name or
                        // Namespace attribute throws into the outer catch.
                        DsTable table = CreatTableObj(node.Attributes["Name"].Value, node.ParentNode.Attributes["Namespace"].Value);

                        WriteTaskInfo(table);

                        // Break the processing if cancellation requested
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            // On cancellation here the caller's root is returned as it stood.
                            return root;
                        }

                        // Add throws if two entity types share a qualified name, and that ends the
                        // whole read in the catch below.
                        InsertTable(rootEntityType, table );



                        // Derived types are set aside so that base fields can be appended after
                        // every type is read, whatever order the document lists them in.
                        if (node.Attributes["BaseType"] != null)
                        {
                            table.baseTypeName = node.Attributes["BaseType"].Value;
                            lsEntityTypesBase.Add(table);
                        }
                        countFields = GetChildNodes(odata, countFields, node, table);

                        //Define PK 
                        foreach (KeyValuePair<int, string> inf in table.key.PropertyRef)
                        {
                            // Key names are matched to fields after both pass through
                            // DSLowerUnBracket. A key name with no matching property is ignored,
                            // and PkOrder takes the 1-based position from the Key element.
                            DsField field = table.fields.Find(n => Default.DSLowerUnBracket(n.name) == Default.DSLowerUnBracket(inf.Value));
                            if (field != null)
                            {
                                field.isPk = true;
                                field.PkOrder = inf.Key;
                            }
                        }
                    }
                }
                foreach (var entityTypeTable in lsEntityTypesBase)
                {
                    if (!string.IsNullOrEmpty(entityTypeTable.baseTypeName))
                    {
                        // On a dictionary, FirstOrDefault yields a pair with a null Value when no
                        // key matches exactly, and the null check handles that case.
                        var baseTableEntry = rootEntityType.tables.FirstOrDefault(t => t.Key == entityTypeTable.baseTypeName);
                        var baseTable = baseTableEntry.Value;
                        if (baseTable != null)
                        {
                            // The entry under showName is the same object as entityTypeTable, so
                            // its own list grows by the base's field references, after its own
                            // fields. Only one level is added per type; a base's own base fields
                            // come along only if they were appended to it earlier in this loop.
                            rootEntityType.tables[entityTypeTable.showName].fields.AddRange(baseTable.fields.ToList());
                        }
                    }
                }
                foreach (XmlNode node in doc.GetElementsByTagName("EntitySet"))
                {
                    // An empty tableName takes every set; otherwise the set's Name must equal it
                    // exactly, case included.
                    if (tableName == "" || node.Attributes["Name"].Value.Equals(tableName))
                    {
                        // A set already in root with at least one field is left alone. A missing
                        // set, or one with no fields, is built and replaces the existing entry.
                        if (!root.tables.ContainsKey(node.Attributes["Name"].Value) || root.tables[node.Attributes["Name"].Value].fields.Count <= 0 )
                        {
                            countEntitys = countEntitys + 1;
                            countFields = 0;

                            // With an empty namespace the name is trimmed of its leading dot, e.g.
                            // '.Orders' becomes 'Orders', so sets are keyed by their bare name.
                            DsTable table = CreatTableObj(node.Attributes["Name"].Value, "");
                            WriteTaskInfo(table);

                            // Break the processing if cancellation requested
                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                return root;
                            }

                            // InsertTableSet removes any entry of the same name first, so the new
                            // table, still empty, takes its place before its fields are filled.
                            InsertTableSet(root, table );


                            if (node.Attributes["EntityType"] != null)
                            {
                                var entityTypeEntry = rootEntityType.tables.FirstOrDefault(t => t.Key == node.Attributes["EntityType"].Value);
                                var entityType = entityTypeEntry.Value;
                                if (entityType != null)
                                {
                                    // ToList gives the set its own list, but the DsField objects
                                    // are the entity type's, so the PK flags set in the first pass
                                    // already show on these fields. If the type is not found, the
                                    // set keeps no fields.
                                    table.fields = rootEntityType.tables[node.Attributes["EntityType"].Value].fields.ToList();
                                }
                                //Define PK 
                                foreach (KeyValuePair<int, string> inf in table.key.PropertyRef)
                                {
                                    DsField field = table.fields.Find(n => Default.DSLowerUnBracket(n.name) == Default.DSLowerUnBracket(inf.Value));
                                    if (field != null)
                                    {
                                        field.isPk = true;
                                        field.PkOrder = inf.Key;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string posicao = countEntitys.ToString() + " " + countFields.ToString();
                // The counters from the position string go into the log line so that the failing
                // element and child node can be located.
                Default.DSUtilLog("[DS ERROR: ERL " + "618" + "] - " + ex.Message + " " + posicao, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false,  Default.gAppFlagDebugLevel_on, false, false);
            }

            return root;
        }

        /// <summary>
        /// Builds an empty table whose name and showName are both the qualified name, with the
        /// leading dot trimmed when the namespace is empty.
        /// </summary>
        private static DsTable CreatTableObj(string name, string nameSpace)
        {
            DsTable table         = new DsTable();
            table.schema          = "";
            table.name            = (nameSpace + "." + name).TrimStart('.');
            table.showName        = (nameSpace + "." + name).TrimStart('.'); 
            table.baseTypeName    = "";
            table.fields          = new List<DsField>()
            {
            };

            return table;
        }

        /// <summary>
        /// The table is keyed by showName, and Add throws on a duplicate instead of replacing it.
        /// </summary>
        private static void InsertTable(GenericRoot root, DsTable table )
        {
            var tableName = table.showName;

            root.tables.Add(tableName, table);
        }

        private static void InsertTableSet(GenericRoot root, DsTable table)
        {
            var tableName = table.showName;

            if (root.tables.ContainsKey(tableName))
            {
                root.tables.Remove(tableName);
            }
            
            root.tables.Add(tableName, table);
        }

        /// <summary>
        /// Changes the shared progress text only when this table's showName differs from the one
        /// shown last, and leaves DSTskEvTbLine as the 'Reading information from table ...'
        /// message.
        /// </summary>
        private static void WriteTaskInfo( DsTable table)
        {
            if (Default.DSTskTitleInf != table.showName)
            {
                Default.DSTskTitleInf = table.showName;

                Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
            }
        }

        /// <summary>
        /// Walks the direct children of an EntityType: Property elements become fields, Key
        /// elements fill the table's key, and any other child is skipped. The returned count
        /// includes every child node, not only properties, and only serves the error position.
        /// </summary>
        private static int GetChildNodes( DSControlMetaData odata, int countFields, XmlNode node , DsTable table)
        {
            foreach (XmlNode nodeProperty in node.ChildNodes)
            {
                countFields = countFields + 1;
                if (nodeProperty.Name.ToLower() == "property")
                {
                    
                    // Lowercasing comes before the prefix is removed, so 'Edm.Decimal' becomes
                    // 'decimal'. ParseTypeODataV4 gets the field by ref and may change it from
                    // that source type.
                    DsField field = new DsField
                    {
                        name = Default.DSValidColumn(nodeProperty.Attributes["Name"].Value.Trim()),
                        sourceType = nodeProperty.Attributes["Type"].Value.ToLower().Replace("edm.", "")


                    };
                    odata.ParseTypeODataV4(field.sourceType, ref field);
                   
                    if (!( table.fields).Contains(field))
                    {
                        (table.fields).Add(field);
                    }

                }
                if (nodeProperty.Name.ToLower() == "key")
                {
                    // Key order starts at 1 and follows the PropertyRef order, e.g. a composite
                    // key of Id then Line gives 1 for Id and 2 for Line.
                    int order = 1;
                    foreach (XmlNode nodeKey in nodeProperty.ChildNodes)
                    {
                        table.key.PropertyRef.Add(order, nodeKey.Attributes["Name"].Value);
                        order = order + 1;
                    }
                }
            }
            return countFields;
        }

       

    }
}
