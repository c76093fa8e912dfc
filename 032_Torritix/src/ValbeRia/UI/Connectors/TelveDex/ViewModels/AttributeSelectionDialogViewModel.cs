/*
 * Backs a dialog for choosing an attribute schema definition from a list that can be filtered by
 * text. The constructor keeps the full list and copies it into an observable list for display.
 * Setting Filter to a new value clears the displayed list and hands a lazily evaluated, paged
 * sequence of matches to a BackgroundEnumerator, which delivers the pages to ProcessItems to
 * append. ManualStop asks the enumerator to stop.
 */
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex.ViewModels
{
    public class AttributeSelectionDialogViewModel
    {
        private IList<AttributeSchemaDefinition> _schemaAttributes;


        private string _filter = null;
        /// <summary>
        /// Runs the filtering sequence for each Filter change and can be stopped through
        /// ManualStop.
        /// </summary>
        public BackgroundEnumerator<IList<AttributeSchemaDefinition>> _searchEnumerator;

        public AttributeSchemaDefinition SelectedAttribute { set; get; }

        public IList<AttributeSchemaDefinition> SchemaAttributes
        {
            get { return _schemaAttributes; }
            set { _schemaAttributes = value; }
        }

        public ObservableCollection<AttributeSchemaDefinition> CurrentSchemaAttributes { set; get; }

        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // Setting the same value again, including null to null, does not restart
                // filtering.
                if (value != _filter)
                {
                    string prevFilter = _filter;

                    _filter = value;

                    DoFilter(prevFilter, _filter);
                }
            }
        }
        public AttributeSelectionDialogViewModel(IList<AttributeSchemaDefinition> schemaAttributes)
        {
            this.SchemaAttributes = schemaAttributes;
            // Starts as a copy holding every attribute, so the dialog shows the full list before
            // any filter is typed.
            this.CurrentSchemaAttributes = new ObservableCollection<AttributeSchemaDefinition>(schemaAttributes);
            _searchEnumerator = new BackgroundEnumerator<IList<AttributeSchemaDefinition>>();

        }

        private void DoFilter(string oldFilter, string newFilter)
        {
            // The displayed list is emptied first, and matches are then appended page by page as
            // the enumerator delivers them.
            CurrentSchemaAttributes.Clear();
            _searchEnumerator.StartEnumerate(EnumerateItems(_schemaAttributes, newFilter), ProcessItems);
        }

        public void ManualStop()
        {
            _searchEnumerator.Stop();
        }

        private IEnumerable<IList<AttributeSchemaDefinition>> EnumerateItems(IList<AttributeSchemaDefinition> attributes, string filter)
        {
            // Matches are grouped into pages of 10. For example, 23 matches give pages of 10, 10
            // and 3, while exactly 20 matches give 10, 10 and then an empty final page.
            var pageSize = 10;
            var index = 0;
            var res = new List<AttributeSchemaDefinition>();
            foreach (var schema in attributes)
            {
                // Case-insensitive substring match on DisplayName or Name. An empty filter matches
                // every attribute, because IndexOf of an empty string returns 0.
                if (schema.DisplayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    schema.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    index++;
                    res.Add(schema);
                    if (index % pageSize == 0)
                    {
                        yield return res;
                        // A new list is started after each yield, so a page already handed out is
                        // not changed by later matches.
                        res = new List<AttributeSchemaDefinition>();
                    }
                }
            }
            // Yields whatever is left after the loop, even an empty list, so the last partial page
            // is not lost.
            yield return res;
        }

        private void ProcessItems(IList<AttributeSchemaDefinition> foundSchemas)
        {
            foreach (var item in foundSchemas)
            {
                CurrentSchemaAttributes.Add(item);
            }
        }
    }
}
