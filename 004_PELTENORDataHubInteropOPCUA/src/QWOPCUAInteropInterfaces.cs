/*
 * COM-visible interfaces, each pinned to a fixed GUID, expose OPC UA results, browse nodes, tags,
 * tag collections and item change notifications to COM clients. Members marked not COM-visible
 * stay usable from .NET code while hidden from COM callers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PELTENOR.DataHub.OPCUA;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    [ComVisible(true)]
    [Guid("50C9B081-4C04-4097-BB42-EDB46F77EA6E")]
    public interface IQWOPCUAResult
    {
        bool Success { get; set; }
        string ErrorMessage { get; set; }
        string Result { get; set; }
    }

    [ComVisible(true)]
    [Guid("BABEB2AF-64B7-4E75-BF51-17FC17262DBC")]
    public interface IQWOPCUANode
    {
        string DisplayName { get; set; }
        string NodeId { get; set; }
        string Class { get; set; }
    }

    [ComVisible(true)]
    [Guid("6DCA9CD3-48EC-4BCB-BD4F-658938973CE3")]
    public interface IQWOPCUATag
    {
        string TagPath { get; set; }
        string DisplayName { get; set; }
        int ClientHandle { get; set; }
        
        /// <summary>
        /// Hidden from COM, so only .NET code can turn the tag into the library's OPCUATag type.
        /// </summary>
        [ComVisible(false)]
        OPCUATag ToOPCUATag();
    }

    [ComVisible(true)]
    [Guid("B66B6B3A-ED1F-419A-8010-261A6E60626B")]
    public interface IQWOPCUATagCollection
    {
        /// <summary>
        /// Takes the concrete QWOPCUATag class, not the IQWOPCUATag interface.
        /// </summary>
        void Add(QWOPCUATag tag);

        /// <summary>
        /// Generic IList&lt;T&gt; cannot be exposed through COM, so the list is readable only from
        /// .NET.
        /// </summary>
        [ComVisible(false)]
        IList<QWOPCUATag> Tags { get; }
    }

    [ComVisible(true)]
    [Guid("7CB88F08-76BB-4015-AB7C-6F850A6B6C65")]
    public interface IQWOPCUAItemChangeInfo
    {
        int ClientHandle { get; set; }
        string NodeId { get; set; }
        string Value { get; set; }
        string Timestamp { get; set; }
        int Quality { get; set; }
    }
}
