using System.Collections.Generic;

namespace TransferAPI.Models
{
    /// <summary>
    /// One folder of a Tree; Type says which listing it came from.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public List<Node> Children { get; set; } = new List<Node>();
    }
}
