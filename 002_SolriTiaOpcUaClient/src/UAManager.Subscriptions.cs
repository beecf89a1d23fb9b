/*
 * Creates OPC UA subscriptions on named sessions and attaches monitored items to browsed nodes,
 * recording them in the manager's shared collections SubscriptionList and dict_monitoredItems.
 * CreateSubscription looks up a session by name in SessionList, attaches and creates the
 * subscription, then files it under that session name. Each item method copies the subscription's
 * DefaultItem, points the copy at the node from a ReferenceDescription, adds it and calls
 * ApplyChanges. The item methods read objSubscription.Session, so the subscription has to be
 * attached to a session before they are called. Every method logs any exception and returns its
 * StatusCode when it is a ServiceResultException, otherwise Bad.
 */
using SolriTia.Logger.SDK;
using Newtonsoft.Json;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        /// <summary>
        /// Returns Good whenever no exception is thrown, even when AddSubscription reports false;
        /// in that case the subscription is still created but is neither recorded in
        /// SubscriptionList nor logged.
        /// </summary>
        public uint CreateSubscription(string strSessionName, ref Subscription objSubscription)
        {
            try
            {
                Subscription subscription = objSubscription;

                bool bOK = ((Session)SessionList[strSessionName]).AddSubscription(subscription);

                subscription.Create();

                if (bOK)
                {
                    // Each subscription is wrapped in its own one-entry dictionary keyed by
                    // DisplayName, so two subscriptions with the same display name can sit in one
                    // session's list without a key clash.
                    Dictionary<string, Subscription> dictSubscription = new Dictionary<string, Subscription>();

                    dictSubscription.Add(subscription.DisplayName, subscription);

                    // A fresh list is assigned when the session has no entry, a null entry or an
                    // empty list; otherwise the new entry is appended to the existing list.
                    if (SubscriptionList.ContainsKey(strSessionName) == true && SubscriptionList[strSessionName] != null && SubscriptionList[strSessionName].Count > 0)
                    {
                        SubscriptionList[strSessionName].Add(dictSubscription);
                    }
                    else
                    {
                        List<Dictionary<string, Subscription>> opcList = new List<Dictionary<string, Subscription>>();
                        opcList.Add(dictSubscription);

                        SubscriptionList[strSessionName] = opcList;
                    }

                    string strMessage = string.Format("A new subscription with the following properties: [ Display Name: {0}, Publishing Interval: {1}, Keep Alive Count: {2}, Lifetime Count: {3}, Max Notifications Per Publish: {4}, Priority: {5}, PublishingEnabled: {6} ] was successfully created.", subscription.DisplayName, subscription.PublishingInterval, subscription.KeepAliveCount, subscription.LifetimeCount, subscription.MaxNotificationsPerPublish, subscription.Priority, subscription.PublishingEnabled);

                    WriteLog(MessageType.Inform, strMessage);
                }

                return StatusCodes.Good;

            }
            catch (Exception ex)
            {
                WriteLog(MessageType.Error, "An error occurred when trying to create the subscription. Exception: " + ex);

                // A ServiceResultException carries the server's status code, which is passed back
                // to the caller; any other exception is reported as plain Bad.
                ServiceResultException serviceResultException = ex as ServiceResultException;

                if (serviceResultException != null)
                {
                    return serviceResultException.StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
        }

        /// <summary>
        /// Unlike the two methods below, this one also confirms the item to the subscription, turns
        /// publishing on and records the item per subscription Id in dict_monitoredItems.
        /// </summary>
        public uint CreateMonitoredItem(ReferenceDescription objReferenceDescription, ref Subscription objSubscription, bool bUseDataChangeFilter = false, DataChangeFilter _filter = null)
        {
            try
            {
                MonitoredItem monitoredItem = new MonitoredItem(objSubscription.DefaultItem);

                monitoredItem.DisplayName = objSubscription.Session.NodeCache.GetDisplayText(objReferenceDescription);

                monitoredItem.StartNodeId = (NodeId)objReferenceDescription.NodeId;

                monitoredItem.NodeClass = objReferenceDescription.NodeClass;

                monitoredItem.AttributeId = Attributes.Value;

                // In OPC UA a sampling interval of -1 requests the subscription's publishing
                // interval as the sampling rate.
                monitoredItem.SamplingInterval = -1;

                // The filter is read before _filter can replace it, so the switch to EventNotifier
                // depends on the DefaultItem's filter, not on the filter passed in.
                EventFilter eventFilter = monitoredItem.Filter as EventFilter;

                // With bUseDataChangeFilter true, the filter is replaced even when _filter is
                // null, which clears the copied default filter.
                if (bUseDataChangeFilter == true)
                {
                    monitoredItem.Filter = _filter;
                }

                if (eventFilter != null)
                {
                    monitoredItem.AttributeId = Attributes.EventNotifier;
                }

                // add to the subscription.
                objSubscription.AddItem(monitoredItem);

                // update the items on the server, add the item if necessary
                List<uint> results;

                // The first result is taken as this item's status; an empty result list throws,
                // which the catch turns into Bad.
                objSubscription.ApplyChanges(out results);

                if (results[0] == StatusCodes.Good)
                {
                    // ItemsCreated is called only on Good, but the item stays in the subscription
                    // either way.
                    objSubscription.ItemsCreated(monitoredItem);
                }

                // Publishing is enabled whatever the item's result was.
                objSubscription.SetPublishingMode(true);

                // The item is recorded even when results[0] is not Good.
                if (!dict_monitoredItems.Keys.Contains(objSubscription.Id))
                {
                    List<MonitoredItem> ItemList = new List<MonitoredItem>();
                    ItemList.Add(monitoredItem);

                    dict_monitoredItems.Add(objSubscription.Id, ItemList);
                }
                else
                {
                    List<string> lst_objRefDescriptions;
                    lst_objRefDescriptions = new List<string>();
                                        
                    // Duplicates are detected by DisplayName only: two different nodes with the
                    // same display text under one subscription, such as two nodes named
                    // Temperature, leave only the first in dict_monitoredItems, though both were
                    // added to the subscription.
                    foreach (MonitoredItem lst_objMonitoredItem in dict_monitoredItems[objSubscription.Id])
                    {
                        lst_objRefDescriptions.Add(lst_objMonitoredItem.DisplayName);
                    }

                    if(!lst_objRefDescriptions.Contains(monitoredItem.DisplayName))
                        dict_monitoredItems[objSubscription.Id].Add(monitoredItem);
                }

                WriteLog(MessageType.Inform, "Subscribe to monitoreditem " + monitoredItem.ResolvedNodeId);


                // Returns the server's result for the item rather than Good, so the caller sees a
                // failed item status here.
                return results[0];
            }
            catch (Exception ex)
            {
                WriteLog(MessageType.Error, "An error occurred when trying to create the monitored item. Exception: " + ex);

                ServiceResultException serviceResultException = ex as ServiceResultException;

                if (serviceResultException != null)
                {
                    return serviceResultException.StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
        }

        /// <summary>
        /// Creates a Value item with the DefaultItem's filter and returns its first result; it does
        /// not call ItemsCreated, change the publishing mode or record the item in
        /// dict_monitoredItems.
        /// </summary>
        public uint CreateDataMonitoredItem(ReferenceDescription objReferenceDescription, ref Subscription objSubscription)
        {
            try
            {
                MonitoredItem monitoredItem = new MonitoredItem(objSubscription.DefaultItem);

                monitoredItem.DisplayName = objSubscription.Session.NodeCache.GetDisplayText(objReferenceDescription);

                monitoredItem.StartNodeId = (NodeId)objReferenceDescription.NodeId;

                monitoredItem.NodeClass = objReferenceDescription.NodeClass;

                monitoredItem.AttributeId = Attributes.Value;

                monitoredItem.SamplingInterval = -1;

                // add to the subscription.
                objSubscription.AddItem(monitoredItem);

                List<uint> results;

                objSubscription.ApplyChanges(out results);

                WriteLog(MessageType.Inform, "Subscribe to monitoreditem " + monitoredItem.ResolvedNodeId);

                return results[0];
            }
            catch (Exception ex)
            {
                WriteLog(MessageType.Error, "An error occurred when trying to create the monitored item. Exception: " + ex);

                ServiceResultException serviceResultException = ex as ServiceResultException;

                if (serviceResultException != null)
                {
                    return serviceResultException.StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
        }

        /// <summary>
        /// Same steps as CreateDataMonitoredItem but always subscribes to the EventNotifier
        /// attribute, keeping whatever filter the DefaultItem carries; nothing is recorded in
        /// dict_monitoredItems.
        /// </summary>
        public uint CreateEventMonitoredItem(ReferenceDescription objReferenceDescription, ref Subscription objSubscription)
        {
            try
            {
                MonitoredItem monitoredItem = new MonitoredItem(objSubscription.DefaultItem);

                monitoredItem.DisplayName = objSubscription.Session.NodeCache.GetDisplayText(objReferenceDescription);

                monitoredItem.StartNodeId = (NodeId)objReferenceDescription.NodeId;

                monitoredItem.NodeClass = objReferenceDescription.NodeClass;

                monitoredItem.SamplingInterval = -1;

                monitoredItem.AttributeId = Attributes.EventNotifier;

                // add to the subscription.
                objSubscription.AddItem(monitoredItem);

                List<uint> results;

                objSubscription.ApplyChanges(out results);

                WriteLog(MessageType.Inform, "Subscribe to monitoreditem " + monitoredItem.ResolvedNodeId);

                return results[0];
            }
            catch (Exception ex)
            {
                WriteLog(MessageType.Error, "An error occurred when trying to create the monitored item. Exception: " + ex);

                ServiceResultException serviceResultException = ex as ServiceResultException;

                if (serviceResultException != null)
                {
                    return serviceResultException.StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
        }
    }
}
