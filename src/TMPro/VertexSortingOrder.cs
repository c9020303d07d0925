/*
 * Vertex order, where Normal is zero and Reverse is one.
 */
namespace TMPro
{
    public enum VertexSortingOrder { Normal = 0, Reverse = 1 };
}
