/*
 * Lists, reads and presents BACnet object properties, builds device/object/property tree nodes for
 * an ExtJS-style client, and gathers chunked subscription requests. readPropertyTags and
 * getPropertyTags walk the object tags row by row, dispatch progress through
 * DefaultInformationDistributor and stop early when the per-caller flag in _CancelFlags, keyed
 * "clientLocation::callerId" and guarded by _CancelFlagsLock, turns true. getPropertyValues and
 * readPropertyValues build on getPropertyTags, then swap each row for "tag, timestamp, value"
 * strings and group typed values by hosting object. getNetworkTree picks the tree level by the
 * count of '|' segments in the parent tag. updateSubscriptionChunk collects tags per client until
 * the stated chunk count arrives, then subscribes the whole set in one final call.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;

using VALTABEX.Project.Extensions.BACnetConnect.Logic.Carrier;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;

using com.scadaengine.bacnet;

using Newtonsoft.Json;

#endregion

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
   public
      partial class BACnetConnector
      :
         Identity,
         IOnCOVHost,
         IOnEventHost
   {
      #region Internal Methods

      /// <summary>
      /// Returns one row per object tag, at index i: the string values hold the property tags and
      /// the int values hold the matching property identifiers in the same order. Unlike
      /// getPropertyTags it does not call populateProperties or sort. It relies on
      /// parallelPropertyFetcher having filled the objects first.
      /// </summary>
      internal
         ValueWrapper readPropertyTags(
            string clientLocation,
            string callerId,
            string[] objectTags)
      {
         if (DebugEngine.WantMethodAudit("readPropertyTags")) DebugEngine.CreateLogEntry(
         $"readPropertyTags\tSTART\t{clientLocation}");

         // Rows are written by position i in the loop below, so row order follows the deduplicated
         // tag order.
         ValueWrapper
            result = new ValueWrapper(objectTags.Length, 0, 0, 0) { ClientLocation = clientLocation, CallerId = callerId };

         var
            compositeCallerTag = string.Empty;

         #region Manage Cancel Flag

         // The flag and the progress messages exist only when both clientLocation and callerId are
         // given. Writing false resets any flag left under the same key. A true value stored under
         // this key elsewhere makes the loop below break.
         if (!string.IsNullOrEmpty(clientLocation) && !string.IsNullOrEmpty(callerId))
         {
            lock (_CancelFlagsLock)
            {
               compositeCallerTag = $"{clientLocation}::{callerId}";
               _CancelFlags[compositeCallerTag] = false;
            }
         }

         #endregion

         try
         {
            // Duplicates are dropped before fetching, so each object is fetched and reported once.
            objectTags = objectTags.Distinct().ToArray();

            // Progress layout: string 0 is the message kind, string 1 the method, string 2 the
            // current tag; int 0 is the total count and int 1 the current index. The same wrapper
            // is changed and re-sent for every tag.
            var
               infoWrapper = new ValueWrapper(3, 2, 0, 0);

            infoWrapper.SetStringValue(0, "MethodExecutionInformation");
            infoWrapper.SetStringValue(1, "ReadPropertyTags");
            infoWrapper.SetIntValue(0, objectTags.Length);

            parallelPropertyFetcher(objectTags);

            var
               i = 0;

            foreach (string tag in objectTags)
            {
               if (!string.IsNullOrEmpty(compositeCallerTag))
               {
                  infoWrapper.SetStringValue(2, tag);
                  infoWrapper.SetIntValue(1, i);

                  if (DebugEngine.WantMethodAudit("readPropertyTags")) DebugEngine.CreateLogEntry(
                     $"readPropertyTags\tCONTINUE\tMethodExecutionInformation: {tag}");

                  DefaultInformationDistributor.DispatchInformationAsync(null, infoWrapper, DateTime.UtcNow);

                  lock (_CancelFlagsLock)
                  {
                     // Breaking here leaves this row and all later rows unset in the result.
                     if (_CancelFlags.ContainsKey(compositeCallerTag) && _CancelFlags[compositeCallerTag])
                     {
                        break;
                     }
                  }
               }

               if (TagMappedObjects.ContainsKey(tag))
               {
                  var
                     @object = TagMappedObjects[tag];
                  var
                     properties = @object.Properties;

                  result.SetStringValues(i, properties.Select(o => o.Tag).ToArray());
                  result.SetIntValues(i, properties.Select(o => (int)o.PropertyIdentifier).ToArray());
               }
               else
               {
                  // Unknown tags still get a row, kept empty, so later rows stay at the same index
                  // as their input tag.
                  result.SetStringValues(i, new string[0]);
                  result.SetIntValues(i, new int[0]);
               }

               i++;
            }
         }
         catch (Exception e)
         {
            // Any exception is only logged, and the rows filled so far are returned.
            var
               preamble = $"[{MethodInfo.GetCurrentMethod().Name}] ";
            DebugEngine.CreateLogEntry($"{preamble}{e.Message}", EventLogEntryType.Error);
         }
         finally
         {
            // Remove this iteration's cancel flag, which was set at the top of this method
            if (!string.IsNullOrEmpty(compositeCallerTag))
            {
               // The flag is removed whether the loop finished, broke or threw, so the key can be
               // reused by a later call.
               lock (_CancelFlagsLock)
               {
                  if (_CancelFlags.ContainsKey(compositeCallerTag))
                  {
                     _CancelFlags.Remove(compositeCallerTag);
                  }
               }
            }
         }

         if (DebugEngine.WantMethodAudit("readPropertyTags")) DebugEngine.CreateLogEntry(
         $"readPropertyTags\tEND\t{clientLocation}");

         return result;
      }

      /// <summary>
      /// Same row layout and cancel handling as readPropertyTags, but each object's properties are
      /// first populated, optionally filtered by identifier, and sorted by tag. addDescription is
      /// not read here.
      /// </summary>
      internal
         ValueWrapper getPropertyTags(
            string clientLocation,
            string callerId,
            string[] objectTags,
            BACnetPropertyIdentifier[] requiredProperties,
            bool addDescription)
      {
         if (DebugEngine.WantMethodAudit("getPropertyTags")) DebugEngine.CreateLogEntry(
         $"getPropertyTags\tSTART\t{clientLocation}");

         var
            result = new ValueWrapper(objectTags.Length, objectTags.Length, 0, 0) { ClientLocation = clientLocation, CallerId = callerId };

         var
            cancelFlagComposite = string.Empty;

         // A lone "all" identifier counts as no filter. Example: [all] becomes null and every
         // property is returned, while [all, presentValue] stays a filter and keeps only
         // properties whose identifier is one of the two.
         if (!requiredProperties.IsNullOrEmpty() && requiredProperties.Length == 1 && requiredProperties[0] == BACnetPropertyIdentifier.all)
         {
            requiredProperties = null;
         }

         #region Manage Cancel Flag

         if (!string.IsNullOrEmpty(clientLocation) && !string.IsNullOrEmpty(callerId))
         {
            lock (_CancelFlagsLock)
            {
               cancelFlagComposite = $"{clientLocation}::{callerId}";
               _CancelFlags[cancelFlagComposite] = false;
            }
         }

         #endregion

         try
         {
            var infoWrapper = new ValueWrapper(3, 2, 0, 0);

            infoWrapper.SetStringValue(0, "MethodExecutionInformation");
            infoWrapper.SetStringValue(1, "GetPropertyTags");
            infoWrapper.SetIntValue(0, objectTags.Length);

            var
               i = 0;

            foreach (string tag in objectTags)
            {
               if (!string.IsNullOrEmpty(cancelFlagComposite))
               {
                  infoWrapper.SetStringValue(2, tag);
                  infoWrapper.SetIntValue(1, i);

                  if (DebugEngine.WantMethodAudit("getPropertyTags")) DebugEngine.CreateLogEntry(
                     $"getPropertyTags\tCONTINUE\tMethodExecutionInformation: {tag}");

                  DefaultInformationDistributor.DispatchInformationAsync(null, infoWrapper, DateTime.UtcNow);

                  lock (_CancelFlagsLock)
                  {
                     if (_CancelFlags.ContainsKey(cancelFlagComposite) && _CancelFlags[cancelFlagComposite])
                     {
                        break;
                     }
                  }
               }

               if (TagMappedObjects.ContainsKey(tag))
               {
                  var
                     obj = TagMappedObjects[tag];
                  // Properties are populated before being read, so an object whose properties were
                  // not loaded yet still yields its tags.
                  obj.populateProperties(false);

                  IEnumerable<SimpleBACnetProperty>
                     properties = !requiredProperties.IsNullOrEmpty() ? obj.Properties.Where(o => requiredProperties.Contains(o.PropertyIdentifier)) : obj.Properties;

                  // Sorting makes the row order stable across calls. For example, a tag ending
                  // "|description" comes before one ending "|presentValue".
                  properties = properties.OrderBy(p => p.Tag).ToArray();

                  result.SetStringValues(i, properties.Select(p => p.Tag).ToArray());
                  result.SetIntValues(i, properties.Select(p => (int)p.PropertyIdentifier).ToArray());
               }
               else
               {
                  result.SetStringValues(i, new string[0]);
                  result.SetIntValues(i, new int[0]);
               }

               i++;
            }
         }
         catch (Exception e)
         {
            var
               preamble = $"[{MethodInfo.GetCurrentMethod().Name}] ";
            DebugEngine.CreateLogEntry($"{preamble}{e.Message}", EventLogEntryType.Error);
         }
         finally
         {
            // Remove this iteration's cancel flag, which was set at the top of this method
            if (!string.IsNullOrEmpty(cancelFlagComposite))
            {
               lock (_CancelFlagsLock)
               {
                  if (_CancelFlags.ContainsKey(cancelFlagComposite))
                  {
                     _CancelFlags.Remove(cancelFlagComposite);
                  }
               }
            }
         }

         if (DebugEngine.WantMethodAudit("getPropertyTags")) DebugEngine.CreateLogEntry(
         $"getPropertyTags\tEND\t{clientLocation}");

         return result;
      }

      /// <summary>
      /// Takes the property tags from getPropertyTags, then replaces each string row with
      /// "tag\r\ntimestamp\r\nvalue" entries. Only tags found in TagMappedProperties are kept.
      /// AnyValue receives BACnetObject instances that group the typed values by hosting object.
      /// The int rows stay as getPropertyTags left them.
      /// </summary>
      internal
         ValueWrapper getPropertyValues(
            string clientLocation,
            string callerId,
            string[] objectTags,
            BACnetPropertyIdentifier[] requiredProperties)
      {
         var
            result = getPropertyTags(clientLocation, callerId, objectTags, requiredProperties, false);
         var
            bacnetObjects = new Dictionary<string, BACnetObject>(objectTags.Length);

         for (int i = 0; i < result.StringValues.GetLength(0); i++)
         {
            // Example: property "A|B|C|D|presentValue" holding 21.5 gives "A|B|C|D|presentValue",
            // then its ISO 8601 timestamp, then "21.5", separated by CRLF. A null value leaves the
            // last line empty. The hosting object tag is "A|B|C|D", made by cutting the last '|'
            // segment.
            var
               properties =
               result.StringValues[i]
                  .Where(propertyTag => TagMappedProperties.ContainsKey(propertyTag))
                  .Select(propertyTag => new { propertyTag, property = TagMappedProperties[propertyTag] })
                  .Select(d => new
                  {
                     tagWithValue = string.Format("{0}\r\n{1}\r\n{2}", d.propertyTag, d.property.TimeStamp.ToIso8601String(), (d.property.Value != null ? d.property.Value.ToString() : string.Empty)),
                     hostingObjectTag = d.propertyTag.RemoveLastSegment('\u007c'),
                     typedPropertyValue = new BACnetPropertyValue(d.property)
                  })
                  .ToArray();

            result.SetStringValues(i, properties.Select(p => p.tagWithValue).ToArray());

            foreach (var prop in properties)
            {
               // One BACnetObject is created per distinct hosting object tag across all rows, and
               // it collects the values of every property that maps to it.
               if (!bacnetObjects.ContainsKey(prop.hostingObjectTag))
               {
                  bacnetObjects[prop.hostingObjectTag] = new BACnetObject(prop.hostingObjectTag);
               }

               bacnetObjects[prop.hostingObjectTag].PropertyValues.Add(prop.typedPropertyValue);
            }
         }

         result.AnyValue = bacnetObjects.Values.ToArray();
         return result;
      }

      /// <summary>
      /// Expands a device instance into the tags of its discovered objects. An unknown instance
      /// gives no tags and so an empty result.
      /// </summary>
      internal
         ValueWrapper getAllPropertyValues(string clientLocation,
                                           string callerId,
                                           int deviceInstance,
                                           BACnetPropertyIdentifier[] requiredProperties)
      {
         string[] objectTags = DiscoveredDevices.ContainsKey(deviceInstance) ?
            DiscoveredDevices[deviceInstance].Objects.Select(o => o.Tag)
            .ToArray() : new string[0];

         return getPropertyValues(clientLocation, callerId, objectTags, requiredProperties);
      }

      /// <summary>
      /// Builds its result the same way as getPropertyValues, through getPropertyTags, with the
      /// same string format and object grouping.
      /// </summary>
      internal
         ValueWrapper readPropertyValues(string clientLocation,
                                         string callerId,
                                         string[] objectTags,
                                         BACnetPropertyIdentifier[] requiredProperties)
      {
         var
            result = getPropertyTags(clientLocation, callerId, objectTags, requiredProperties, false);
         var
            bacnetObjects = new Dictionary<string, BACnetObject>(objectTags.Length);

         for (int i = 0; i < result.StringValues.GetLength(0); i++)
         {
            var
               properties =
               result.StringValues[i]
                  .Where(propertyTag => TagMappedProperties.ContainsKey(propertyTag))
                  .Select(propertyTag => new { propertyTag, property = TagMappedProperties[propertyTag] })
                  .Select(d => new
                  {
                     tagWithValue = string.Format("{0}\r\n{1}\r\n{2}", d.propertyTag, d.property.TimeStamp.ToIso8601String(), (d.property.Value != null ? d.property.Value.ToString() : string.Empty)),
                     hostingObjectTag = d.propertyTag.RemoveLastSegment('\u007c'),
                     typedPropertyValue = new BACnetPropertyValue(d.property)
                  })
                  .ToArray();

            result.SetStringValues(i, properties.Select(p => p.tagWithValue).ToArray());

            foreach (var prop in properties)
            {
               if (!bacnetObjects.ContainsKey(prop.hostingObjectTag))
               {
                  bacnetObjects[prop.hostingObjectTag] = new BACnetObject(prop.hostingObjectTag);
               }

               bacnetObjects[prop.hostingObjectTag].PropertyValues.Add(prop.typedPropertyValue);
            }
         }

         result.AnyValue = bacnetObjects.Values.ToArray();
         return result;
      }

      /// <summary>
      /// Expands a device instance into the tags of its discovered objects and passes them to
      /// readPropertyValues. An unknown instance yields an empty tag list.
      /// </summary>
      internal
         ValueWrapper readAllPropertyValues(string clientLocation,
                                            string callerId,
                                            int deviceInstance,
                                            BACnetPropertyIdentifier[] requiredProperties)
      {
         string[] objectTags = DiscoveredDevices.ContainsKey(deviceInstance) ?
            DiscoveredDevices[deviceInstance].Objects.Select(o => o.Tag)
            .ToArray() : new string[0];

         return readPropertyValues(clientLocation, callerId, objectTags, requiredProperties);
      }

      /// <summary>
      /// Picks the tree level from the number of '|' segments in parentNode. Fewer than 3
      /// (including "", which splits into one segment) lists all devices, 3 lists that device's
      /// objects, and 4 lists that object's properties. For 5 or more, AnyValue is left unset.
      /// </summary>
      internal
         ValueWrapper getNetworkTree(string parentNode)
      {
         ValueWrapper result = new ValueWrapper();

         try
         {
            var
               level = parentNode.Split(new char[] { '|' }).Length;

            if (level < 3)
            {
               // Empty location and caller ids keep getDeviceTags from creating cancel flags or
               // sending progress messages. The first row holds the device tags, which are sorted
               // before being wrapped.
               var
                  tags = getDeviceTags(string.Empty, string.Empty, false, false)
                     .StringValues[0]
                     .Sort();

               object[] nodes = wrapTagsIntoExtJsTreeNodes(tags);

               var
                  treeResult = new
                  {
                     success = true,
                     total = nodes.Length,
                     nodes = nodes,
                     exceptionMessage = string.Empty,
                  };

               result.AnyValue = treeResult;
            }
            else if (level == 3)
            {
               var
                  tags = getObjectTags(string.Empty, string.Empty, new[] { parentNode })
                     .StringValues[0];

               var
                  nodes = wrapTagsIntoExtJsTreeNodes(tags);

               var
                  treeResult = new
                  {
                     success = true,
                     total = nodes.Length,
                     nodes = nodes,
                     exceptionMessage = string.Empty,
                  };

               result.AnyValue = treeResult;
            }
            else if (level == 4)
            {
               // A null filter returns every property of the object, already sorted by
               // getPropertyTags.
               var
                  tags = getPropertyTags(string.Empty, string.Empty, new[] { parentNode }, null, false)
                     .StringValues[0];

               var
                  nodes = wrapTagsIntoExtJsTreeNodes(tags);

               var
                  treeResult = new
                  {
                     success = true,
                     total = nodes.Length,
                     nodes = nodes,
                     exceptionMessage = string.Empty,
                  };

               result.AnyValue = treeResult;
            }
         }
         catch (Exception e)
         {
            // A failure returns the same shape as success, with success false, no nodes and the
            // exception text, so the client can still render an empty tree.
            var
               preamble = $"[{MethodInfo.GetCurrentMethod().Name}] ";
            DebugEngine.CreateLogEntry($"{preamble}{e.Message}", EventLogEntryType.Error);

            var
               treeResult = new
               {
                  success = false,
                  total = 0,
                  nodes = new object[0],
                  exceptionMessage = e.Message
               };

            result.AnyValue = treeResult;
         }

         return result;
      }

      /// <summary>
      /// Builds a filtered tree of devices with their objects as children. filter is a JSON array
      /// of ExtJSFilter. Only the first entry whose property is "tag" is used, matched
      /// case-insensitively as a substring of each object tag. With no such entry the filter is ""
      /// and every object matches.
      /// </summary>
      internal object getNetworkTreeFiltered(string filter)
      {
         object result = null;

         try
         {
            var
               filters = JsonConvert.DeserializeObject<ExtJSFilter[]>(filter);

            var
               tagFilter = (filters
                  .Where(f => f.property == "tag")
                  .Select(f => f.value.ToLower())
                  .FirstOrDefault()) ?? string.Empty;

            var
               nodes = new List<Object>();
            var
               objFilteredByTag = TagMappedObjects
                  .Values
                  .Where(o => o.Tag.ToLower().Contains(tagFilter))
                  .OrderBy(o => o.Tag)
                  .ToArray();

            // Objects are sorted by tag before grouping, so each device's children keep tag order,
            // and devices appear in the order of their first matching object.
            var
               deviceGroups = objFilteredByTag
               .GroupBy(o => o.HostingDevice.Instance);

            foreach (var g in deviceGroups)
            {
               var
                  objects =
                  g.Select(o => new
                  {
                     text = o.Name,
                     cls = "bacnetobject",
                     id = o.Tag
                  });

               // A hosting device missing from DiscoveredDevices throws here, and the catch below
               // then returns the failure object.
               var
                  device = DiscoveredDevices[g.Key];

               var
                  node = new
                  {
                     text = device.Name,
                     cls = device.State == DeviceState.Online ? "bacnetdevice" : "bacnetdevice-offline",
                     id = device.Tag,
                     children = objects.ToArray()
                  };

               nodes.Add(node);
            }

            result =
               new
               {
                  success = true,
                  total = nodes.Count(),
                  nodes = nodes.ToArray()
               };
         }
         catch (Exception e)
         {
            var
               preamble = $"[{MethodInfo.GetCurrentMethod().Name}] ";

            DebugEngine.CreateLogEntry(
               $"{preamble}{e.Message}",
               EventLogEntryType.Error);

            // Only the failure object carries exceptionMessage; the success object above has no
            // such field.
            result = new { success = false, total = 0, nodes = new object[0], exceptionMessage = e.Message };
         }

         return result;
      }

      /// <summary>
      /// Runs one call at a time under _UpdateSubscriptionChunkLock. Tags are gathered per
      /// clientLocation, and each chunk is also subscribed at once with false. When the count of
      /// received chunks equals chunkCount, all gathered tags are subscribed together with true.
      /// The returned result always comes from the per-chunk call.
      /// </summary>
      internal
         ValueWrapper updateSubscriptionChunk(
            string clientLocation,
            string callerId,
            string[] propertyTags,
            int chunkNumber,
            int chunkCount)
      {
         lock (_UpdateSubscriptionChunkLock)
         {
            if (DebugEngine.WantMethodAudit("updateSubscriptionChunk")) DebugEngine.CreateLogEntry(
               $"updateSubscriptionChunk\tSTART\t{clientLocation}");

            ValueWrapper
               result = new ValueWrapper();

            try
            {
               // A missing or null slot starts a new batch. A slot is set to null after a batch
               // completes, so the next call for that client starts over. Example with chunkCount
               // 3: the counts run 1, 2, 3, and the third call sends all tags from the three
               // chunks.
               if (!updateSubscriptionChunks.ContainsKey(clientLocation) || updateSubscriptionChunks[clientLocation] == null)
               {
                  updateSubscriptionChunks[clientLocation] = new ChunkList<string>(propertyTags);
                  updateSubscriptionChunks[clientLocation].ChunkCount = 1;
               }
               else
               {
                  updateSubscriptionChunks[clientLocation].AddRange(propertyTags);
                  updateSubscriptionChunks[clientLocation].ChunkCount++;
               }

               result = updateSubscription(
                  clientLocation,
                  callerId,
                  propertyTags,
                  false);

               if (updateSubscriptionChunks[clientLocation].ChunkCount == chunkCount)
               {
                  var
                     finalTagArray = updateSubscriptionChunks[clientLocation].ToArray();
                  // The slot is cleared before the final call, so chunks that arrive later begin a
                  // new batch.
                  updateSubscriptionChunks[clientLocation] = null;

                  // The final call uses a fixed caller id built from nameof parts, and its return
                  // value is discarded.
                  updateSubscription(
                     clientLocation,
                     $"{nameof(VALTABEX)}.{nameof(Project)}.{nameof(Extensions)}.{nameof(BACnetConnect)}.{nameof(Logic)}.{nameof(Engine)}.{nameof(BACnetConnector)}.updateSubscriptionChunks::final",
                     finalTagArray,
                     true);
               }
            }
            catch (Exception e)
            {
               var
                  preamble = $"[{MethodInfo.GetCurrentMethod().Name}] ";
               DebugEngine.CreateLogEntry($"{preamble}{e.Message}", EventLogEntryType.Error);
            }

            if (DebugEngine.WantMethodAudit("updateSubscriptionChunk")) DebugEngine.CreateLogEntry(
               $"updateSubscriptionChunk\tEND\t{clientLocation}");

            return result;
         }
      }
      #endregion Internal Methods

      #region Private Methods

      /// <summary>
      /// Wraps each tag into one tree node, keeping the input order and length.
      /// </summary>
      private
         object[] wrapTagsIntoExtJsTreeNodes(string[] tags)
      {
         var
            nodes = new object[tags.Length];

         for (int i = 0; i < tags.Length; i++)
         {
            nodes[i] = wrapTagIntoExtJsTreeNode(tags[i]);
         }

         return nodes;
      }

      /// <summary>
      /// The segment count sets the node type. For example "X|Y|Z|W" has 4 segments, giving cls
      /// "bacnetobject", text "W" and leaf false; only 5-segment property tags are leaves. A tag
      /// with fewer than 3 or more than 5 segments indexes outside nodeClasses and throws.
      /// </summary>
      private
         object wrapTagIntoExtJsTreeNode(string tag)
      {
         // The helper object is created on first use and then shared by every node built
         // afterwards.
         if (extJsHelper == null)
         {
            extJsHelper = new
            {
               config = new
               {
                  options = new
                  {
                     settings = new { }
                  }
               }
            };
         }

         var
            segments = tag.Split(new char[] { '|' });
         var
            nodeClasses = new string[] { "bacnetdevice", "bacnetobject", "bacnetproperty" };

         return new
         {
            text = segments[segments.Length - 1],
            cls = nodeClasses[segments.Length - 3],
            leaf = segments.Length == 5,
            id = tag,
            helper = extJsHelper
         };
      }

      /// <summary>
      /// state is expected to be a List&lt;SubscriptionTarget&gt;; any other value, or null, makes
      /// this do nothing. Only known properties that still have no value are read from the device,
      /// with a 50 ms pause after each read, so properties that already hold a value cause no
      /// device traffic.
      /// </summary>
      private
         void readAfterSubscription(object state)
      {
         if (DebugEngine.WantMethodAudit("readAfterSubscription")) DebugEngine.CreateLogEntry(
            "readAfterSubscription\tSTART");

         var
            targets = state as List<SubscriptionTarget>;

         if (targets != null)
         {
            foreach (SubscriptionTarget target in targets)
            {
               if (TagMappedProperties.ContainsKey(target.Tag))
               {
                  var
                     property = TagMappedProperties[target.Tag];

                  if (property.Value == null)
                  {
                     property.ReadValueFromDevice(true, true);
                     Thread.Sleep(50);
                  }
               }
            }
         }

         if (DebugEngine.WantMethodAudit("readAfterSubscription")) DebugEngine.CreateLogEntry(
            "readAfterSubscription\tEND");
      }

      #endregion Private Methods
   }
}
