// Stands in for the OPC UA .NET stack: the node interface (Opc.Ua.INode) and the multi-dimensional array value
// (Opc.Ua.Matrix) that clients read.
using System;

namespace Opc.Ua
{
    /// <summary>A node of a server's address space as a client sees it.</summary>
    public interface INode
    {
        ExpandedNodeId NodeId { get; }
        NodeClass NodeClass { get; }
        QualifiedName BrowseName { get; }
        LocalizedText DisplayName { get; }
    }

    /// <summary>A multi-dimensional array value: its elements flat, row by row, and the length of each dimension.</summary>
    public class Matrix
    {
        public Matrix(Array value, BuiltInType builtInType)
        {
            Dimensions = new int[value.Rank];
            for (int i = 0; i < value.Rank; i++) Dimensions[i] = value.GetLength(i);
            Elements = Array.CreateInstance(value.GetType().GetElementType(), value.Length);
            int index = 0;
            foreach (object element in value) Elements.SetValue(element, index++);
        }

        public Array Elements { get; }
        public int[] Dimensions { get; }
    }
}
