using System.Collections.Generic;



namespace Scorched.Core.Player
{
    /// <summary>
    /// Contains the items, balls and the players accumulated booty.
    /// </summary>
    public class Booty
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Booty()
        {
            // Starts empty so Add and ItemAt never see a null list.
            Items = new List<Item>();
        }

        /// <summary>
        /// Retreives the items.
        /// </summary>
        public List<Item> Items { get; set; }

        /// <summary>
        /// The time limit balls of the player.
        /// </summary>
        public int BootyBoxes { get; set; }

        /// <summary>
        /// The players stash (cash).
        /// </summary>
        public float Stash { get; set; }

        /// <summary>
        /// The players earnings (cash).
        /// </summary>
        public float Earning { get; set; }

        /// <summary>
        /// Adds an item.
        /// </summary>
        /// <param name="label">Label of the item.</param>
        /// <param name="value">Value of the item.</param>
        public void Add(string label, float value)
        {
            // Labels are unique: a repeated label adds to the existing value instead of adding a
            // second entry.
            foreach(Item item in Items)
            {
                if(item.Label == label)
                {
                    item.Value += value;
                    return;
                }
            }

            // Only reached when no item has this label, so each label appears once.
            Items.Add(new Item(label, value));
        }

        /// <summary>
        /// It holds the items count.
        /// </summary>
        public int Count { get { return Items.Count; } }

        /// <summary>
        /// When a specific item is selected, this index is used.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <returns>The item itself</returns>
        public Item ItemAt(int index)
        {
            // Out of range indices give null instead of throwing, so callers must check the
            // result.
            if (index < 0 || index >= Items.Count)
                return null;

            return Items[index];
        }

        #region Item

        /// <summary>
        /// Specific bonus.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="label">Label</param>
            /// <param name="value">value</param>
            public Item(string label, float value)
            {
                Label = label;
                Value = value;
            }

            /// <summary>
            /// Label of the bonus.
            /// </summary>
            public string Label { get; set; }

            /// <summary>
            /// Level of the bonus.
            /// </summary>
            public float Value { get; set; }
        }
        #endregion
    }
} // namespace Scorched.Core.Player. ------------------------------------------
