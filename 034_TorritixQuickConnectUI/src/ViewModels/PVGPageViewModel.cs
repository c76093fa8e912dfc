/*
 * Describes two page kinds, an attribute page and a text page, each pairing a content page with
 * two icons and a caption. The base class gives no icons and the text "PVG Page". Each subclass
 * creates its own content page in its constructor and looks up its normal and selected icons as
 * application resources. ToString returns a fixed item name for each subclass.
 */
using System;
using System.Windows;
using System.Windows.Media;



namespace Torritix.QuickConnect.UI.ViewModels
{
    public class PVGPageViewModel
    {
        /// <summary>
        /// Set only through the protected setter, which each subclass calls once in its
        /// constructor.
        /// </summary>
        private PVG_Page _contentPage;

        public virtual ImageSource PageIcon
        {
            get
            {
                return null;
            }
        }
        public virtual ImageSource SelectedPageIcon
        {
            get
            {
                return null;
            }
        }

        public virtual String OperationDescription
        {
            get
            {
                return "PVG Page";
            }
            
        } 
        public PVG_Page ContentPage
        {
            get
            {
                return _contentPage;
            }
            protected set
            {
                _contentPage = value;
            }
        }
    }
    
    public class PVGPropertyPageViewModel : PVGPageViewModel
    {
        public override ImageSource PageIcon
        {
            get
            {
                // TryFindResource returns null when the key is missing, and the as cast yields
                // null for a resource that is not an ImageSource. Either way the getter returns
                // null instead of throwing.
                return Application.Current.TryFindResource("PVG_Property") as ImageSource;
            }
        }

        public override ImageSource SelectedPageIcon
        {
            get
            {
                // The selected-state icon uses the same key with a _w suffix; the text page
                // follows the same pattern.
                return Application.Current.TryFindResource("PVG_Property_w") as ImageSource;
            }
        }

        public override String OperationDescription
        {
            get
            {
                return "Attribute";
            }
        }

        public PVGPropertyPageViewModel() : base()
        {
            this.ContentPage = new PVG_PropertyPage();
        }

        /// <summary>
        /// Returns a fixed name instead of the type name, so each page kind has a stable string of
        /// its own.
        /// </summary>
        public override string ToString()
        {
            return "itemPVGPropertyPage";
        }
    }

    public class PVGConstantPageViewModel : PVGPageViewModel
    {
        public override ImageSource PageIcon
        {
            get
            {
                return Application.Current.TryFindResource("PVG_Text") as ImageSource;
            }
        }
        public override ImageSource SelectedPageIcon
        {
            get
            {
                return Application.Current.TryFindResource("PVG_Text_w") as ImageSource;
            }
        }

        public override String OperationDescription
        {
            get
            {
                return "Text";
            }
        }
        public PVGConstantPageViewModel() : base()
        {
            this.ContentPage = new PVG_ConstantPage();
        }

        public override string ToString()
        {
            return "itemPVGConstantPage";
        }
    }
}
