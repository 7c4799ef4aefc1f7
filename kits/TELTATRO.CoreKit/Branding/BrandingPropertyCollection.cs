using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The branding properties of one group, in the order the editor shows them.
    /// </summary>
    public class BrandingPropertyGroup : ObservableCollection<BrandingProperty>
    {
        public BrandingPropertyGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The property that changed last.</summary>
        public BrandingProperty ActiveProperty { get; private set; }

        /// <summary>A property of the group changed; the sender is the group.</summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        protected override void InsertItem(int index, BrandingProperty item)
        {
            item.PropertyChanged += Item_PropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (BrandingProperty item in this)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ActiveProperty = (BrandingProperty)sender;
            ItemPropertyChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The branding properties of a theme stylesheet, in groups.
    /// </summary>
    public class BrandingPropertyCollection : ObservableCollection<BrandingPropertyGroup>
    {
        public BrandingPropertyCollection(IViewModel parentModel)
        {
            ParentModel = parentModel;
        }

        /// <summary>The view model the properties belong to.</summary>
        public IViewModel ParentModel { get; private set; }

        /// <summary>True while <see cref="Update"/> merges another collection in.</summary>
        public bool IsUpdating { get; private set; }

        /// <summary>A property of a group changed; the sender is the group, whose ActiveProperty is the property.</summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        /// <summary>Adds the property at the end of its group; a group that is missing is added at the end.</summary>
        public void AddProperty(BrandingProperty property)
        {
            BrandingPropertyGroup group = this.FirstOrDefault(x => x.Name == property.Group);
            if (group == null)
            {
                group = new BrandingPropertyGroup(property.Group);
                Add(group);
            }
            group.Add(property);
        }

        /// <summary>
        /// Makes this collection hold the groups and properties of <paramref name="source"/>, in its order: a property
        /// of the same name and type that is here already stays and takes the new value, the others are added
        /// (as copies) or removed.
        /// </summary>
        public void Update(BrandingPropertyCollection source)
        {
            IsUpdating = true;
            try
            {
                for (int g = 0; g < source.Count; g++)
                {
                    BrandingPropertyGroup sourceGroup = source[g];
                    BrandingPropertyGroup group = this.Skip(g).FirstOrDefault(x => x.Name == sourceGroup.Name);
                    if (group == null)
                    {
                        group = new BrandingPropertyGroup(sourceGroup.Name);
                        Insert(g, group);
                    }
                    else if (IndexOf(group) != g)
                    {
                        Move(IndexOf(group), g);
                    }
                    for (int p = 0; p < sourceGroup.Count; p++)
                    {
                        BrandingProperty sourceProperty = sourceGroup[p];
                        BrandingProperty property = group.Skip(p).FirstOrDefault(x => x.Name == sourceProperty.Name && x.Type == sourceProperty.Type);
                        if (property == null)
                        {
                            property = sourceProperty.Duplicate();
                            property.ParentModel = ParentModel;
                            group.Insert(p, property);
                        }
                        else
                        {
                            if (group.IndexOf(property) != p)
                            {
                                group.Move(group.IndexOf(property), p);
                            }
                            property.Value = sourceProperty.Value;
                        }
                    }
                    while (group.Count > sourceGroup.Count)
                    {
                        group.RemoveAt(group.Count - 1);
                    }
                }
                while (Count > source.Count)
                {
                    RemoveAt(Count - 1);
                }
            }
            finally
            {
                IsUpdating = false;
            }
        }

        protected override void InsertItem(int index, BrandingPropertyGroup item)
        {
            item.ItemPropertyChanged += Group_ItemPropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ItemPropertyChanged -= Group_ItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (BrandingPropertyGroup group in this)
            {
                group.ItemPropertyChanged -= Group_ItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void Group_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
