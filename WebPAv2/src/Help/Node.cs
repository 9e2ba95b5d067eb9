/*
 * Describes a tree node and its display state, with its child nodes split into two sorted lists.
 * Folder children are keyed by string and object children by long, and each SortedList keeps its
 * own keys in order. Nodes returns a new list with all folders first and then all objects. Clone
 * copies a node's scalar fields into a fresh node with a new State and empty child lists. State
 * holds four boolean flags for a node.
 */
using System.Collections.Generic;
using System.Linq;

namespace WebPAv2.Help {
    public class Node {
        public string ParentNodeId { get; set; } = "";

        public string Id { get; set; }

        public string Term { get; set; }

        public string Name { get; set; }

        public int ObjectsID { get; set; }

        public int Partition { get; set; }

        public bool Group { get; set; }

        public long KeyForList { get; set; }

        public int Number { get; set; }

        public StateObject StateObj { get; set; }

        public bool IsSuppression { get; set; }

        public bool IsFire { get; set; }

        public bool IsFault { get; set; }

        public bool IsAlarm { get; set; }

        public string Address { get; set; } = "";

        public int CanMove { get; set; }

        public string IdNode { get; set; }

        public string Text { get; set; }

        public string TextSearch { get; set; }

        public bool IsGlobalAlarm { get; set; }

        public string Icon { get; set; } = "";

        public State State { get; set; } = new State();

        /// <summary>
        /// Keys must be unique within each list: SortedList.Add throws on a duplicate, while the
        /// indexer setter replaces the existing node.
        /// </summary>
        public SortedList<string, Node> NodesSortFolders { get; set; } = new SortedList<string, Node>();

        public SortedList<long, Node> NodesSortObjects { get; set; } = new SortedList<long, Node>();

        /// <summary>
        /// Built anew on every read, so adding to or removing from the returned list does not
        /// change the node's children; use the two sorted lists for that. Example: folders keyed
        /// "b" and "a" with objects keyed 5 and 2 come back as a, b, 2, 5.
        /// </summary>
        public List<Node> Nodes {
            get {
                List<Node> list = NodesSortFolders.Values.ToList();
                list.AddRange(NodesSortObjects.Values.ToList());
                return list;
            }
        }

        public bool Dbl { get; set; }

        public Node() { }


        /// <summary>
        /// Makes a shallow copy without children. StateObj is the same reference as in the source,
        /// while State and both child lists are new and empty, so the copy's Checked, Expanded and
        /// other flags start false.
        /// </summary>
        public Node Clone() {
            return new Node {
                Id = Id,
                ParentNodeId = ParentNodeId,
                Term = Term,
                Name = Name,
                ObjectsID = ObjectsID,
                Partition = Partition,
                Group = Group,
                Number = Number,
                StateObj = StateObj,
                IsSuppression = IsSuppression,
                IsFire = IsFire,
                IsFault = IsFault,
                IsAlarm = IsAlarm,
                Address = Address,
                CanMove = CanMove,
                IdNode = IdNode,
                Text = Text,
                TextSearch = TextSearch,
                IsGlobalAlarm = IsGlobalAlarm,
                Icon = Icon,
                State = new State(),
                NodesSortFolders = new SortedList<string, Node>(),
                NodesSortObjects = new SortedList<long, Node>(),
                Dbl = Dbl,
                KeyForList = KeyForList
            };
        }


    }

    public class State {
        public bool Checked { get; set; }

        public bool Disabled { get; set; }

        public bool Expanded { get; set; }

        public bool Selected { get; set; }

        public State() { }
    }
}
