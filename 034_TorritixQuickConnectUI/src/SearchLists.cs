namespace Torritix.QuickConnect.UI
{
    using System.Collections.Generic;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UI.BasicControls.ViewModels;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using System;

    /// <summary>
    /// Class that implements IItemWithView interface for a QcPropertyViewCollection object an source item instance.
    /// </summary>
    /// <typeparam name="TItem">
    /// The type of the source item.
    /// </typeparam>
    internal class ItemWithView<TItem> : IItemWithView<TItem>
    {
        /// <summary>
        /// The item view.
        /// </summary>
        private readonly QcPropertyViewCollection itemView;

        /// <summary>
        /// The source item.
        /// </summary>
        private readonly TItem sourceItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemWithView{TItem}"/> class.
        /// </summary>
        /// <param name="itemView">
        /// The item view.
        /// </param>
        /// <param name="sourceItem">
        /// The source item.
        /// </param>
        public ItemWithView(QcPropertyViewCollection itemView, TItem sourceItem)
        {
            this.itemView = itemView;
            this.sourceItem = sourceItem;
        }

        /// <summary>
        /// Gets the item view.
        /// </summary>
        public QcPropertyViewCollection ItemView
        {
            get { return this.itemView; }
        }

        /// <summary>
        /// Gets the source item.
        /// </summary>
        public TItem SourceItem
        {
            get { return this.sourceItem; }
        }

        /// <summary>
        /// The get value.
        /// </summary>
        /// <param name="descr">
        /// The descr.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        public virtual object GetValue(QcPropertyDescriptor descr)
        {
            // Only descriptors the view actually holds are looked up, so a column that this item
            // has no value for shows empty (null) instead of failing on the indexer.
            if (!this.ItemView.Contains(descr))
            {
                return null;
            }

            return this.ItemView[descr].StringView;
        }

        /// <summary>
        /// Method prints out that item`s view
        /// </summary>
        /// <returns>String with key property value</returns>
        public override string ToString()
        {
            // With an empty view there is no key value to print, so null is returned; otherwise
            // the first property view is taken as the key property.
            if (this.ItemView.Count <= 0)
            {
                return null;
            }

            return this.ItemView[0].StringView;
        }
    }

    /// <summary>
    /// Class that implements IItemWithView interface for a QcPropertyViewCollection object an source item instance.
    /// </summary>
    /// <typeparam name="TItem">
    /// The type of the source item.
    /// </typeparam>
    internal class SyncHistoryItemWithView<TItem> : ItemWithView<TItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemWithView{TItem}"/> class.
        /// </summary>
        /// <param name="itemView">
        /// The item view.
        /// </param>
        /// <param name="sourceItem">
        /// The source item.
        /// </param>
        public SyncHistoryItemWithView(QcPropertyViewCollection itemView, TItem sourceItem)
            : base(itemView, sourceItem)
        {
        }

        /// <summary>
        /// Method provides status image for synchronization history item for current user
        /// </summary>
        /// <param name="descr">QuickConnect property descriptor</param>
        /// <returns>Status icon according to a result of synchronization or "clock" icon for tasks that will be executed later</returns>
        public override object GetValue(QcPropertyDescriptor descr)
        {
            // Only Result-sourced properties are turned into images here; every other source falls
            // through to the plain string view of the base class.
            QcPropertySource srcType = descr.PropertySource;
            if (srcType == QcPropertySource.Image)
            {
                if (descr.PropertyName != null)
                {
                    switch (descr.PropertyName)
                    {
                        case "Status":
                            // The stored result text must be an exact RunStatus member name, or
                            // Enum.Parse throws; a null FirstValue throws as well. A valid status
                            // outside the three cases breaks out and yields null, so the cell
                            // stays blank.
                            switch ((RunStatus)Enum.Parse(typeof(RunStatus), this.ItemView[descr].ResultValue.FirstValue))
                            {
                                case RunStatus.Success:
                                    return ImageLibrary.SuccessImage;
                                case RunStatus.PartialSuccess:
                                    return ImageLibrary.PartSuccessImage;
                                case RunStatus.Failed:
                                    return ImageLibrary.ErrorImage;
                            }

                            break;
                        // Scheduled and MappingArrows always get their fixed icon, whatever value
                        // the item holds.
                        case "Scheduled":
                            return ImageLibrary.IsScheduledImage;
                        case "MappingArrows":
                            return ImageLibrary.BothSideArrowImage;
                    }
                }

                // A Result property with a null or unknown name shows no image rather than falling
                // back to its string view.
                return null;
            }

            return base.GetValue(descr);
        }
    }

    /// <summary>
    /// Class that implements IItemWithView interface for a QcPropertyViewCollection object an source item instance.
    /// </summary>
    /// <typeparam name="TItem">
    /// The type of the source item.
    /// </typeparam>
    internal class OperationItemWithView<TItem> : ItemWithView<TItem>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="ItemWithView{TItem}"/> class.
        /// </summary> 
        /// <param name="itemView">
        /// The item view.
        /// </param> 
        /// <param name="sourceItem">
        /// The source item.
        /// </param>
        public OperationItemWithView(QcPropertyViewCollection itemView, TItem sourceItem)
            : base(itemView, sourceItem)
        {
        }

        /// <summary>
        /// Method provides status image for operation item
        /// </summary>
        /// <param name="descr">QuickConnect property descriptor</param>
        /// <returns>Status icon according to a result of the operation</returns>
        public override object GetValue(QcPropertyDescriptor descr)
        {
            QcPropertySource srcType = descr.PropertySource;
            if (srcType == QcPropertySource.Image)
            {
                if (descr.PropertyName != null)
                {
                    switch (descr.PropertyName)
                    {
                        case "Status":
                            // The result text must parse as "True" or "False" (case ignored), or
                            // Boolean.Parse throws. A false value maps to the success icon and a
                            // true value to the error icon, so the stored flag reads as "failed".
                            if (!Boolean.Parse(this.ItemView[descr].ResultValue.FirstValue))
                            {
                                return ImageLibrary.SuccessImage;
                            }
                            else 
                            {
                                return ImageLibrary.ErrorImage;
                            }

                    }
                }

                // Any Result property other than Status, or one with a null name, gets no image.
                return null;
            }

            return base.GetValue(descr);
        }
    }

    /// <summary>
    ///  Class that interrupts existing mechanism of getting a view from a source item for columns of a table with not mapped objects. 
    ///  This class is used to get a view from a source item for as a columns data for table with not mapped objects and fill the columns with a data/images etc. 
    /// </summary>
    internal class EditModeNotMappedObjectsSearchList : EditModeMappingSearchList<SystemEntry>
    {

        /// <summary>
        ///  EditModeNotMappedObjectsSearchList constructor: fills the properties descriptors
        /// </summary>
        /// 
        /// <param name="propertyDescriptors">Property Collection</param>
        /// <param name="itemProvider">An ISearchListItemProvider object that provides items for the search list.</param>
        /// <param name="detailsDialogFactory">An IDetailsDialogFactory object that creates a details dialog for showing a stand-alone object.</param>
        public EditModeNotMappedObjectsSearchList(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<SystemEntry> itemProvider, IDetailsDialogFactory<SystemEntry> detailsDialogFactory)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory)
        {
        }
        
    }
}
