// Stand-in for the OPC UA stack: methods of the stand-in servers' objects, described by their
// InputArguments and OutputArguments properties and called with input values that must match
// them. See StandInServer.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    public sealed partial class StandInServer
    {
        readonly Dictionary<(NodeId ObjectId, NodeId MethodId), (Argument[] Inputs, Func<object[], object[]> Function)> m_methods =
            new Dictionary<(NodeId, NodeId), (Argument[], Func<object[], object[]>)>();

        /// <summary>
        /// Adds a method to an object: the function gets the input values, in the order of the input
        /// arguments, and returns the output values; a ServiceResultException it throws is the call's status.
        /// </summary>
        public NodeId AddMethod(string nodeId, string name, string objectNodeId, Argument[] inputArguments, Argument[] outputArguments, Func<object[], object[]> function)
        {
            NodeId methodId = AddNode(new Node { NodeClass = NodeClass.Method }, nodeId, name, objectNodeId, null);
            AddMethod(NodeId.Parse(objectNodeId), methodId, inputArguments, function);
            AddProperty(methodId, "InputArguments", inputArguments);
            AddProperty(methodId, "OutputArguments", outputArguments);
            return methodId;
        }

        void AddMethod(NodeId objectId, NodeId methodId, Argument[] inputArguments, Func<object[], object[]> function)
        {
            lock (m_lock) m_methods[(objectId, methodId)] = (inputArguments, function);
        }

        /// <summary>A read-only property holding the arguments, named in the standard namespace as callers look it up.</summary>
        void AddProperty(NodeId methodId, string name, Argument[] arguments)
        {
            var property = new VariableNode
            {
                NodeId = ChildId(methodId, name), NodeClass = NodeClass.Variable,
                BrowseName = new QualifiedName(name), DisplayName = new LocalizedText(name),
                DataType = new NodeId((uint)BuiltInType.ExtensionObject), ValueRank = 1, Writable = false,
                Value = new DataValue { Value = arguments.Select(argument => new ExtensionObject(argument)).ToArray(), SourceTimestamp = DateTime.UtcNow },
            };
            Add(property, methodId, ReferenceTypeIds.HasProperty);
        }

        /// <summary>The id of a node's child: the node's identifier, a dot and the child's name.</summary>
        static NodeId ChildId(NodeId parentId, string name) => new NodeId(parentId.Identifier + "." + name, parentId.NamespaceIndex);

        internal CallMethodResult Call(CallMethodRequest request)
        {
            if (FindNode(request.ObjectId) == null) return new CallMethodResult { StatusCode = StatusCodes.BadNodeIdUnknown };
            (Argument[] Inputs, Func<object[], object[]> Function) method;
            lock (m_lock) if (!m_methods.TryGetValue((request.ObjectId, request.MethodId), out method)) return new CallMethodResult { StatusCode = StatusCodes.BadMethodInvalid };
            object[] values = (request.InputArguments ?? new VariantCollection()).Select(value => CopyValue(value.Value)).ToArray();
            if (values.Length != method.Inputs.Length) return new CallMethodResult { StatusCode = values.Length < method.Inputs.Length ? StatusCodes.BadArgumentsMissing : StatusCodes.BadTooManyArguments };
            if (values.Where((value, ii) => !Accepts(new VariableNode { DataType = method.Inputs[ii].DataType, ValueRank = method.Inputs[ii].ValueRank }, value)).Any())
                return new CallMethodResult { StatusCode = StatusCodes.BadInvalidArgument };
            var result = new CallMethodResult();
            try { result.OutputArguments.AddRange(method.Function(values).Select(value => new Variant(value))); }
            catch (ServiceResultException e) { result.StatusCode = e.StatusCode; }
            return result;
        }

        /// <summary>A value as a client receives it: arguments are copied, as they would cross the wire.</summary>
        static object CopyValue(object value) => value is ExtensionObject[] objects
            ? objects.Select(o => new ExtensionObject(o.Body is Argument a
                ? new Argument { Name = a.Name, DataType = a.DataType, ValueRank = a.ValueRank, Value = a.Value, DefaultValue = a.DefaultValue, Description = a.Description }
                : o.Body)).ToArray()
            : value;
    }
}
