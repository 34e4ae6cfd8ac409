/*
 * Turns chunk notifications into calls to the connection dispenser by overriding two hooks of
 * OracleONSNotificationManager. GetEventTypeForNotification supplies a fixed subscription string
 * for chunk events. HandleEvent decodes each notification body into text and splits it into space-
 * or tab-separated key=value tokens collected in a Hashtable. It drops events whose version is 2
 * or higher, then passes the remaining fields as an OracleChunkEventArgs to ProcessChunkMoveEvent.
 * Any exception during parsing or dispatch is caught and only traced, so a malformed event is
 * dropped without reaching the caller.
 */
namespace OracleInternal.ServiceObjects {
   using System.Collections;
   using Oracle.ManagedDataAccess.Client;
   using OracleInternal.Common;
   using OracleInternal.ConnectionPool;
   using OracleInternal.I18N;
   using OracleInternal.NotificationServices;
   using System;

   internal class OracleChunkNotificationManager : OracleONSNotificationManager {

      /// <summary>
      /// Both arguments are ignored, so every call returns the same subscription string, which
      /// filters on the chunk event type.
      /// </summary>
      protected override string GetEventTypeForNotification(string eventTypeFromDb, string serviceName)
      {
         if (ProviderConfig.m_bTraceLevelPrivate)
            Trace.Write(OracleTraceLevel.Private,
               OracleTraceTag.SvcObj | OracleTraceTag.Entry,
               OracleTraceClassName.OracleChunkNotificationManager,
               OracleTraceFuncName.GetEventTypeForNotification);
         try
         {
            string eventType = "(%\"eventType=database/event/chunk\")";

            // Only appears in the trace output below.
            string type = "static";

            if (ProviderConfig.m_bTraceLevelPrivate)
               Trace.Write(OracleTraceLevel.Private,
                  OracleTraceTag.SvcObj,
                  OracleTraceClassName.OracleONSNotificationManager,
                  OracleTraceFuncName.RegisterForNotification,
                  string.Format("({0}) (string.type={1}) (subscription.string={2})",
                  "SHARD",
                  type, eventType));

            return eventType;
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPrivate)
               Trace.Write(OracleTraceLevel.Private,
                  OracleTraceTag.SvcObj | OracleTraceTag.Exit,
                  OracleTraceClassName.OracleChunkNotificationManager,
                  OracleTraceFuncName.GetEventTypeForNotification);
         }
      }

      protected override void HandleEvent(
         object notification)
      {
         if (ProviderConfig.m_bTraceLevelPrivate)
            Trace.Write(OracleTraceLevel.Private,
               OracleTraceTag.SvcObj | OracleTraceTag.Entry,
               OracleTraceClassName.OracleChunkNotificationManager,
               OracleTraceFuncName.HandleEvent);
         try
         {
            // A null notification is skipped and only the entry and exit traces are written.
            if (notification != null)
            {
               try
               {
                  Notification notify = (Notification)notification;

                  // Each sbyte of the body is cast to a byte with the same bits, so the text
                  // converter receives the raw payload unchanged.
                  byte[] buffer = Array.ConvertAll(
                     notify.body(), delegate (sbyte a) { return (byte)a; });
                  string eventString = Conv.GetInstance(871).ConvertBytesToString(
                     buffer, 0, buffer.Length, null, true);

                  if (ProviderConfig.m_bTraceLevelPrivate)
                     Trace.Write(OracleTraceLevel.Private,
                        OracleTraceTag.RLB,
                        OracleTraceClassName.OracleChunkNotificationManager,
                        OracleTraceFuncName.HandleEvent,
                        eventString);

                  // Keys are stored lowercased, so the lookups below must use lowercase names. A
                  // repeated key makes Hashtable.Add throw, and the catch below then drops the
                  // whole event.
                  Hashtable parsedEvents = new Hashtable();
                  string[] events;

                  eventString = eventString.Trim();
                  // Consecutive separators yield empty tokens, which the check below skips.
                  events = eventString.Split(new char[] { ' ', '\t' });
                  for (int eventIndex = 0; eventIndex < events.Length; eventIndex++)
                  {
                     string subEvent = events[eventIndex].Trim();
                     if (!String.IsNullOrEmpty(subEvent))
                     {
                        // The key is everything before the first '='. A token with no '=' gives
                        // -1, so Substring throws and the event is dropped.
                        int equalPos = subEvent.IndexOf('=');
                        string key = subEvent.Substring(0, equalPos).ToLower();
                        object value;

                        // List values drop the character right after '=' and the final character,
                        // then split on commas. For example, "keys=(a,b)" has equalPos 4, so
                        // Substring(6, 3) gives "a,b", which becomes ["a","b"].
                        if ((String.Compare(key, "keys", true) == 0) ||
                           (String.Compare(key, "splitvalue", true) == 0))
                        {
                           value = ((subEvent.Substring(equalPos + 2,
                              (subEvent.Length - 1) - (equalPos + 2))).Split(new char[] { ',' }));
                        }
                        else
                        {
                           // Everything after the first '=' is kept, so further '=' signs stay in
                           // the value.
                           value = subEvent.Substring(equalPos + 1, subEvent.Length - equalPos - 1);
                           // The timestamp value contains a space, so the following token is
                           // consumed and joined to it: "timestamp=X" followed by "Y" becomes "X
                           // Y", and the loop skips past "Y".
                           if (String.Compare(key, "timestamp", true) == 0)
                              value += " " + events[++eventIndex];
                        }
                        parsedEvents.Add(key, value);
                     }
                  }

                  // Validate version
                  float version = 0;
                  // A missing version entry makes ToString throw and the event is dropped. An
                  // unparsable version leaves 0, so the event is still processed.
                  float.TryParse(parsedEvents["version"].ToString(), out version);

                  // Ignore for version 2.0 and above
                  if (version >= 2)
                     return;

                  // Every scalar field is lowercased with the invariant culture, and a field
                  // missing from the event becomes an empty string rather than null.
                  string eventType = (parsedEvents["event_type"] != null) ?
                     (parsedEvents["event_type"].ToString().ToLowerInvariant()) : (string.Empty);

                  string chunk = parsedEvents["chunk"] != null ?
                     (parsedEvents["chunk"].ToString().ToLowerInvariant()) : (string.Empty);

                  string newChunk = parsedEvents["newchunk"] != null ?
                     (parsedEvents["newchunk"].ToString().ToLowerInvariant()) : (string.Empty);

                  string toChunk = parsedEvents["tochunk"] != null ?
                     (parsedEvents["tochunk"].ToString().ToLowerInvariant()) : (string.Empty);

                  string instance = parsedEvents["instance"] != null ?
                     (parsedEvents["instance"].ToString().ToLowerInvariant()) : (string.Empty);

                  string database = parsedEvents["database"] != null ?
                     (parsedEvents["database"].ToString().ToLowerInvariant()) : (string.Empty);

                  string dbDomain = parsedEvents["db_domain"] != null ?
                     (parsedEvents["db_domain"].ToString().ToLowerInvariant()) : (string.Empty);

                  string timestamp = parsedEvents["timestamp"] != null ?
                     (parsedEvents["timestamp"].ToString().ToLowerInvariant()) : (string.Empty);

                  string timeZone = parsedEvents["timezone"] != null ?
                     (parsedEvents["timezone"].ToString().ToLowerInvariant()) : (string.Empty);

                  string priority = parsedEvents["priority"] != null ?
                     (parsedEvents["priority"].ToString().ToLowerInvariant()) : (string.Empty);

                  string hash = parsedEvents["hash"] != null ?
                     (parsedEvents["hash"].ToString().ToLowerInvariant()) : (string.Empty);

                  string status = parsedEvents["status"] != null ?
                     (parsedEvents["status"].ToString().ToLowerInvariant()) : (string.Empty);

                  // The list fields stay null when absent, and their arrays are passed through
                  // without lowercasing.
                  string[] keys = parsedEvents["keys"] != null ? (string[])parsedEvents["keys"] : null;

                  string[] splitValues = parsedEvents["splitvalue"] != null ? (string[])parsedEvents["splitvalue"] : null;


                  if (ProviderConfig.m_bTraceLevelPrivate)
                     Trace.Write(OracleTraceLevel.Private,
                        OracleTraceTag.HA,
                        OracleTraceClassName.OracleChunkNotificationManager,
                        OracleTraceFuncName.HandleEvent,
                          "Event=" + eventType + ";"
                        + "Chunk=" + chunk + ";"
                        + "newchunk=" + newChunk + ";"
                        + "tochunk=" + toChunk + ";"
                        + "Instance=" + instance + ";"
                        + "Database=" + database + ";"
                        + "Database domain=" + dbDomain + ";"
                        + "Status=" + status + ";"
                        + "TimeStamp=" + timestamp + ";"
                        + "TimeZone=" + timeZone + ";"
                        + "Priority=" + priority + ";"
                        + "Hash=" + hash + ";"
                        + "Keys=" + StringArrayToString(keys) + ";"
                        + "Splitvalue=" + StringArrayToString(splitValues) + "\n");

                  // The parsed fields are handed to the connection dispenser, which acts on the
                  // chunk event. Any exception it throws is caught below along with parse errors.
                  OracleInternal.ConnectionPool.OracleConnectionDispenser
                     <OraclePoolManager, OraclePool, OracleConnectionImpl>.
                     ProcessChunkMoveEvent(new OracleChunkEventArgs(eventType, chunk, instance,
                     database, dbDomain, status, newChunk, toChunk, hash, priority,
                     keys, splitValues, timestamp, timeZone));
               }
               catch (Exception e)
               {
                  // Failures are only traced and are never rethrown, so the notification caller
                  // continues and the event is lost.
                  if (ProviderConfig.m_bTraceLevelPrivate)
                     Trace.Write(OracleTraceLevel.Private,
                        OracleTraceTag.SvcObj | OracleTraceTag.Error,
                        OracleTraceClassName.OracleChunkNotificationManager,
                        OracleTraceFuncName.HandleEvent,
                        "OracleShardChunkMoveNotificationManager::HandleEvent() failed. - "
                        + e.Message);
               }
            }
         }
         finally
         {
            if (ProviderConfig.m_bTraceLevelPrivate)
               Trace.Write(OracleTraceLevel.Private,
                  OracleTraceTag.SvcObj | OracleTraceTag.Exit,
                  OracleTraceClassName.OracleChunkNotificationManager,
                  OracleTraceFuncName.HandleEvent);
         }
      }

      /// <summary>
      /// Formats an array for trace output. A null or empty array gives an empty string, and
      /// ["a","b"] gives "[a,b]".
      /// </summary>
      static private string StringArrayToString(string[] strArray)
      {
         string arrayToString = string.Empty;

         if (strArray != null && strArray.Length > 0)
         {
            arrayToString = "[";
            for (int i = 0; i < strArray.Length; i++)
            {
               arrayToString += strArray[i];
               // A comma is added after every element except the last, so the string never ends
               // with a stray separator.
               if (i != strArray.Length - 1)
                  arrayToString += ",";
            }
            arrayToString += "]";
         }

         return arrayToString;
      }
   }
}
