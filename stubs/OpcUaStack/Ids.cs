// Stand-in for the OPC UA stack: the standard node ids (namespace 0) that the callers name.
// See StandInServer.cs.
namespace Opc.Ua
{
    public static class ObjectIds
    {
        public static readonly NodeId RootFolder = new NodeId(84u);
        public static readonly NodeId ObjectsFolder = new NodeId(85u);
        public static readonly NodeId TypesFolder = new NodeId(86u);
        public static readonly NodeId Server = new NodeId(2253u);
        public static readonly NodeId Server_ServerCapabilities = new NodeId(2268u);
        public static readonly NodeId Server_ServerCapabilities_AggregateFunctions = new NodeId(2997u);
        public static readonly NodeId AggregateFunction_Interpolative = new NodeId(2341u);
        public static readonly NodeId AggregateFunction_Average = new NodeId(2342u);
        public static readonly NodeId AggregateFunction_TimeAverage = new NodeId(2343u);
        public static readonly NodeId AggregateFunction_Total = new NodeId(2344u);
        public static readonly NodeId AggregateFunction_Minimum = new NodeId(2346u);
        public static readonly NodeId AggregateFunction_Maximum = new NodeId(2347u);
        public static readonly NodeId AggregateFunction_MinimumActualTime = new NodeId(2348u);
        public static readonly NodeId AggregateFunction_MaximumActualTime = new NodeId(2349u);
        public static readonly NodeId AggregateFunction_Range = new NodeId(2350u);
        public static readonly NodeId AggregateFunction_AnnotationCount = new NodeId(2351u);
        public static readonly NodeId AggregateFunction_Count = new NodeId(2352u);
        public static readonly NodeId AggregateFunction_NumberOfTransitions = new NodeId(2355u);
        public static readonly NodeId AggregateFunction_Start = new NodeId(2357u);
        public static readonly NodeId AggregateFunction_End = new NodeId(2358u);
        public static readonly NodeId AggregateFunction_Delta = new NodeId(2359u);
        public static readonly NodeId AggregateFunction_DurationGood = new NodeId(2360u);
        public static readonly NodeId AggregateFunction_DurationBad = new NodeId(2361u);
        public static readonly NodeId AggregateFunction_PercentGood = new NodeId(2362u);
        public static readonly NodeId AggregateFunction_PercentBad = new NodeId(2363u);
        public static readonly NodeId AggregateFunction_WorstQuality = new NodeId(2364u);
        public static readonly NodeId AggregateFunction_TimeAverage2 = new NodeId(11285u);
        public static readonly NodeId AggregateFunction_Minimum2 = new NodeId(11286u);
        public static readonly NodeId AggregateFunction_Maximum2 = new NodeId(11287u);
        public static readonly NodeId AggregateFunction_Range2 = new NodeId(11288u);
        public static readonly NodeId AggregateFunction_WorstQuality2 = new NodeId(11292u);
        public static readonly NodeId AggregateFunction_Total2 = new NodeId(11304u);
        public static readonly NodeId AggregateFunction_MinimumActualTime2 = new NodeId(11305u);
        public static readonly NodeId AggregateFunction_MaximumActualTime2 = new NodeId(11306u);
        public static readonly NodeId AggregateFunction_DurationInStateZero = new NodeId(11307u);
        public static readonly NodeId AggregateFunction_DurationInStateNonZero = new NodeId(11308u);
        public static readonly NodeId AggregateFunction_StandardDeviationSample = new NodeId(11426u);
        public static readonly NodeId AggregateFunction_StandardDeviationPopulation = new NodeId(11427u);
        public static readonly NodeId AggregateFunction_VarianceSample = new NodeId(11428u);
        public static readonly NodeId AggregateFunction_VariancePopulation = new NodeId(11429u);
        public static readonly NodeId AggregateFunction_StartBound = new NodeId(11505u);
        public static readonly NodeId AggregateFunction_EndBound = new NodeId(11506u);
        public static readonly NodeId AggregateFunction_DeltaBounds = new NodeId(11507u);
    }

    /// <summary>The standard folders and type roots by their names.</summary>
    public static class Objects
    {
        public static readonly NodeId RootFolder = ObjectIds.RootFolder;
        public static readonly NodeId ObjectsFolder = ObjectIds.ObjectsFolder;
        public static readonly NodeId TypesFolder = ObjectIds.TypesFolder;
    }

    public static class ObjectTypes
    {
        public static readonly NodeId BaseObjectType = ObjectTypeIds.BaseObjectType;
        public static readonly NodeId BaseEventType = ObjectTypeIds.BaseEventType;
    }

    public static class ObjectTypeIds
    {
        public static readonly NodeId BaseObjectType = new NodeId(58u);
        public static readonly NodeId FolderType = new NodeId(61u);
        public static readonly NodeId BaseEventType = new NodeId(2041u);
        public static readonly NodeId AggregateFunctionType = new NodeId(2340u);
    }

    public static class VariableTypeIds
    {
        public static readonly NodeId BaseDataVariableType = new NodeId(63u);
    }

    public static class DataTypeIds
    {
        public static readonly NodeId BaseDataType = new NodeId(24u);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId References = new NodeId(31u);
        public static readonly NodeId HierarchicalReferences = new NodeId(33u);
        public static readonly NodeId HasChild = new NodeId(34u);
        public static readonly NodeId Organizes = new NodeId(35u);
        public static readonly NodeId HasTypeDefinition = new NodeId(40u);
        public static readonly NodeId HasSubtype = new NodeId(45u);
        public static readonly NodeId HasProperty = new NodeId(46u);
        public static readonly NodeId HasComponent = new NodeId(47u);
    }

    public static class MethodIds
    {
        public static readonly NodeId AcknowledgeableConditionType_Acknowledge = new NodeId(9111u);
        public static readonly NodeId AcknowledgeableConditionType_Confirm = new NodeId(9113u);
    }
}
