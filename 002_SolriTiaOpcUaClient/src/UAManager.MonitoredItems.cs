/*
 * Manages OPC UA monitored items and subscriptions for UAManager. CreateMonitoredItems builds
 * items from reference descriptions, applies them to the server and drops the ones that failed. It
 * records the created items per subscription id in dict_monitoredItems. DeleteMonitoredItems later
 * searches that record by display name to find the server ids to delete. Matching is by display
 * text, so nodes that share a display name count as one. Failures come back as status codes rather
 * than exceptions: a ServiceResultException yields its own code and any other exception yields
 * Bad.
 */
using SolriTia.Logger.SDK;
using SolriTia.Opc.Ua.Client;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        /// <summary>
        /// Create a MonitoredItems for tracking updates to the value attribute of a set of variables.
        /// </summary>
        /// <param name="lstReferenceDescription"></param>
        /// <param name="objSubscription"></param>
        /// <returns> List containing the response from each createMonitoredItem</returns>        
        public List<uint> CreateMonitoredItems(List<ReferenceDescription> lstReferenceDescription, ref Subscription objSubscription, List<bool> bUseDataChangeFilter = null, List<DataChangeFilter> _filters = null)
        {
            // On the normal path the list ApplyChanges returns replaces this one; if an exception
            // occurs before that, the caller gets a single-element list holding the error code.
            List<uint> lstStatusCode = new List<uint>();

            try
            {
                List<MonitoredItem> lstMonitoredItems = new List<MonitoredItem>();
                // index moves in step with lstReferenceDescription, so the i-th flag and filter
                // belong to the i-th reference. bUseDataChangeFilter must be at least as long as
                // the reference list, and _filters is read only where the flag is true; an
                // out-of-range index lands in the catch and is reported as Bad.
                int index = 0;
                foreach (ReferenceDescription refDescriptionVariable in lstReferenceDescription)
                {
                    // Each new item starts as a copy of the subscription's DefaultItem and then
                    // has its node, class and attribute overwritten.
                    MonitoredItem objMonitoredItem = new MonitoredItem(objSubscription.DefaultItem);
                    objMonitoredItem.DisplayName = objSubscription.Session.NodeCache.GetDisplayText(refDescriptionVariable);
                    objMonitoredItem.StartNodeId = (NodeId)refDescriptionVariable.NodeId;
                    objMonitoredItem.NodeClass = refDescriptionVariable.NodeClass;
                    objMonitoredItem.AttributeId = Attributes.Value;
                    // In OPC UA a sampling interval of -1 asks the server to sample at the
                    // subscription's publishing interval.
                    objMonitoredItem.SamplingInterval = -1;

                    /// DataChangeFilter
                    if (bUseDataChangeFilter != null)
                    {
                        if (_filters != null)
                        {
                            if (bUseDataChangeFilter[index])
                            {
                                objMonitoredItem.Filter = _filters[index];
                            }
                        }
                    }
                    index++;
                    // _filters holds only DataChangeFilter objects, so an EventFilter here comes
                    // from the DefaultItem template; such an item watches EventNotifier instead of
                    // Value.
                    if (objMonitoredItem.Filter is EventFilter)
                    {
                        objMonitoredItem.AttributeId = Attributes.EventNotifier;
                    }
                    lstMonitoredItems.Add(objMonitoredItem);
                }

                // Get the list of correctly initialized MonitoredItems, and them to the subscription.
                // create the items     
                objSubscription.AddItems(lstMonitoredItems);
                // Any code other than Good in the returned list triggers the cleanup below.
                objSubscription.ApplyChanges(out lstStatusCode);
                // check if the items have been created.
                if (lstStatusCode.Any(code => code != StatusCodes.Good))
                {
                    // Failed items are found by their Created flag, not by position in the status
                    // list. Each one is logged and removed from the subscription so it does not
                    // reach the tracking dictionary.
                    List<MonitoredItem> lstFailedIitems = lstMonitoredItems.Where(item => item.Created == false).ToList();
                    foreach (MonitoredItem item in lstFailedIitems)
                        WriteLog(SolriTia.Logger.SDK.MessageType.Error, string.Format("An error occurred when trying to create the monitored item {0}. Exception:{1}", item.DisplayName, item.Status.Error.StatusCode.ToString()));
                    objSubscription.RemoveItems(lstFailedIitems);
                }
                // Publishing is switched on only after the items have been applied.
                objSubscription.PublishingEnabled = true;


                // Creates the list of MonitoredItems
                lstMonitoredItems = (List<MonitoredItem>)objSubscription.MonitoredItems;
                // The first call for a subscription stores its whole item list. Later calls append
                // only items whose display name is not yet tracked. Example: tracked {A, B} and
                // the subscription now holds {A, B, C}, so only C is appended.
                if (!dict_monitoredItems.Keys.Contains(objSubscription.Id))
                {
                    dict_monitoredItems.Add(objSubscription.Id, lstMonitoredItems);
                }
                else
                {
                    foreach (MonitoredItem objMItem in lstMonitoredItems)
                    {
                        // The name list is rebuilt for every item, so an item appended earlier in
                        // this loop is also seen by later checks.
                        List<string> lstDisplayNames = new List<string>();
                        foreach (MonitoredItem item in dict_monitoredItems[objSubscription.Id])
                        {
                            lstDisplayNames.Add(item.DisplayName);
                        }
                        if (!lstDisplayNames.Contains(objMItem.DisplayName))
                            dict_monitoredItems[objSubscription.Id].Add(objMItem);

                    }
                }
                // The logged count is the number of references requested, not the number of items
                // created.
                WriteLog(SolriTia.Logger.SDK.MessageType.Inform,
                    "Create Monitored Items succeeded. Count = " + lstReferenceDescription.Count());
            }
            catch (Exception ex)
            {
                WriteLog(SolriTia.Logger.SDK.MessageType.Error, "An error occurred when trying to create the monitored items. Exception: " + ex.Message);
                if (ex is ServiceResultException)
                    lstStatusCode.Add(((ServiceResultException)ex).StatusCode);
                else
                    lstStatusCode.Add(StatusCodes.Bad);
            }

            return lstStatusCode;
        }

        /// <summary>
        /// Remove the subscription from the SubscriptionList and from its session.
        /// </summary>
        /// <param name="objSubscription"></param>
        /// <returns></returns>
        public uint RemoveSubscription(Subscription objSubscription)
        {
            try
            {
                // Every dictionary registered under the session's name loses the entry keyed by
                // the subscription's display name before the session itself drops the
                // subscription.
                foreach (Dictionary<string, Subscription> objSubDictionary in SubscriptionList[objSubscription.Session.SessionName])
                {
                    if (objSubDictionary.ContainsKey(objSubscription.DisplayName))
                    {
                        objSubDictionary.Remove(objSubscription.DisplayName);
                    }
                }
                // Good or Bad reflects only whether the session removed the subscription.
                bool isRemoved = objSubscription.Session.RemoveSubscription(objSubscription);
                return isRemoved ? StatusCodes.Good : StatusCodes.Bad;
            }
            catch (Exception ex)
            {
                // Service exceptions return their own code without logging; only other exceptions
                // are written to the log.
                if (ex is ServiceResultException)
                    return ((ServiceResultException)ex).StatusCode;
                else
                    WriteLog(SolriTia.Logger.SDK.MessageType.Error, "An error occurred when trying to remove the subscription. Exception: " + ex.Message);
                return StatusCodes.Bad;
            }
        }

        /// <summary>
        /// Enables sending of publish requests for the subscription.
        /// </summary>
        /// <param name="objSubscription"></param>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public uint SetPublishingMode(Subscription objSubscription, bool bEnabled)
        {
            try
            {
                // The status code comes from the out value of the subscription's SetPublishingMode
                // call.
                objSubscription.SetPublishingMode(bEnabled, out uint statusCode);
                return statusCode;
            }
            catch (Exception ex)
            {
                WriteLog(SolriTia.Logger.SDK.MessageType.Error, "An error occurred when trying to Set Publishing Mode of the subscription. Exception: " + ex.Message);
                if (ex is ServiceResultException)
                    return ((ServiceResultException)ex).StatusCode;
                return StatusCodes.Bad;
            }
        }

        /// <summary>
        /// Remove the list of monitored items from the subscription.
        /// </summary>
        /// <param name="lstReferenceDescriptionref"></param>
        /// <param name="subscription"></param>
        /// <returns></returns>
        public uint DeleteMonitoredItems(List<ReferenceDescription> lstReferenceDescriptionref, ref Subscription subscription)
        {
            try
            {
                // The new item below serves only to compute the display text of each reference.
                // Tracked items of this subscription with the same text are collected here.
                var items = new { deleteditems = new List<MonitoredItem>() };
                foreach (ReferenceDescription node in lstReferenceDescriptionref)
                {
                    MonitoredItem objMonitoredItem = new MonitoredItem(subscription.DefaultItem);
                    objMonitoredItem.DisplayName = subscription.Session.NodeCache.GetDisplayText(node);
                    uint subscriptionId = subscription.Id;
                    foreach (var item in dict_monitoredItems.Where(x => x.Key == subscriptionId).SelectMany(x => x.Value).ToList())
                    {
                        if (item.DisplayName == objMonitoredItem.DisplayName)
                        {
                            items.deleteditems.Add(item);
                        }
                    }
                }

                UInt32Collection monitoredItemIdsToRemove = new UInt32Collection();

                foreach (var item in items.deleteditems)
                {
                    // Status.Id is the id the server assigned when the item was created, and the
                    // delete request needs it.
                    monitoredItemIdsToRemove.Add(item.Status.Id);
                }

                // The service returns one result per id, in the same order as
                // monitoredItemIdsToRemove.
                var res = subscription.Session.DeleteMonitoredItems(null, subscription.Id, monitoredItemIdsToRemove, out var results, out var diagnosticInfos);
                var statusCode = results[0];
                // Only the items the server deleted are dropped below.
                items.deleteditems.RemoveAll(item => StatusCode.IsBad(results[monitoredItemIdsToRemove.IndexOf(item.Status.Id)]));

                if (StatusCode.IsGood(statusCode))
                {
                    WriteLog(SolriTia.Logger.SDK.MessageType.Inform,
                    "Delete Monitored Items succeeded. Count = " + lstReferenceDescriptionref.Count());

                    // The deleted items leave the subscription too, so a later CreateMonitoredItems
                    // does not track them again from its item list.
                    subscription.RemoveItems(items.deleteditems);

                    // Keys are copied to a list so entries can be replaced or removed while
                    // looping. A subscription left with no tracked items loses its key, and its
                    // next CreateMonitoredItems call takes the first-call path.
                    foreach (var subscriptionId in dict_monitoredItems.Keys.ToList())
                    {
                        dict_monitoredItems[subscriptionId] = dict_monitoredItems[subscriptionId].Where(x => !items.deleteditems.Contains(x)).ToList();

                        if (dict_monitoredItems[subscriptionId].Count() <= 0)
                        {
                            dict_monitoredItems.Remove(subscriptionId);
                        }

                    }
                }
                statusCode = results[0];
                // The first result's code is returned whether or not the tracking was updated.
                return statusCode.Code;
            }
            catch (Exception ex)
            {
                // Errors here are returned without being logged.
                if (ex is ServiceResultException)
                    return ((ServiceResultException)ex).StatusCode;

                return StatusCodes.Bad;
            }
        }

        /// <summary>
        /// Get the Supported Aggregates by the opc server
        /// </summary>
        /// <param name="strSessionName">displayname of the session</param>
        /// <param name="lstSupportedAggregates">output: containg the list of supported aggregates</param>
        /// <returns>0 if no error occurred</returns>
        public uint GetSupportedAggregates(string strSessionName, out List<string> lstSupportedAggregates)
        {
            try
            {
                // An unknown session name or a cast failure ends in the catch, which returns Bad
                // or the service code with a null list.
                Session objSession = (Session)SessionList[strSessionName];
                // HDA_Aggregate does the actual query against the session.
                lstSupportedAggregates = new HDA_Aggregate().GetSupportedAggregates(objSession);
                return StatusCodes.Good;
            }
            catch (Exception ex)
            {
                lstSupportedAggregates = null;
                if (ex is ServiceResultException)
                    return ((ServiceResultException)ex).StatusCode;
                WriteLog(SolriTia.Logger.SDK.MessageType.Error, "An error occurred when trying to get the supported aggregates. Exception: " + ex.Message);
                return StatusCodes.Bad;
            }
        }
    }
}
