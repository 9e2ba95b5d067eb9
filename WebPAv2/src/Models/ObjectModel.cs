using System.Collections.Generic;
using WebPAv2.Help;

namespace WebPAv2.Models
{
    /// <summary>
    /// Список объектов и папок выбранной группы дерева
    /// </summary>
    public class ObjectModel
    {
        public List<Node> ListNode { get; set; } = new List<Node>();
    }
}
