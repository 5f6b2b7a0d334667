using System.Web.UI.WebControls;


namespace ObteTec.SharePoint.Core.Controls
{
    /// <summary>
    /// Simple class to show the images and some text while some processing
    /// is taking place..
    /// </summary>
    public class ProgressLoadingTemplate : System.Web.UI.ITemplate
    {
        /// <summary>
        /// Falls back to the default image only at construction; setting ImagePath to null later
        /// bypasses it.
        /// </summary>
        public string ImagePath { get; set; }
        public string DisplayText { get; set; }


        public ProgressLoadingTemplate(string imagePath, string displayText)
        {
            // A null or empty path uses the default loading image.
            ImagePath = (string.IsNullOrEmpty(imagePath))
                            ? "/_layouts/images/ObteTecSolutions/loading.gif"
                            : imagePath;
            DisplayText = displayText;
        }

        /// <summary>
        /// Instanciate on controls collection.
        /// </summary>
        /// <param name="container"></param>
        // Create the template instance and render hmtl to the stream
        public void InstantiateIn(System.Web.UI.Control container)
        {
            Image img = new Image();
            img.CssClass = "northwind-progressTemplate-Image-Task";
            img.ImageUrl = ImagePath;
            
            //Begin build process user interface
            // Create the label showing the Updating data tag.
            Label lblProgressIndicatorText = new Label { ID = "lblProgressIndicatorText", CssClass = "obtetec-wp-progressTemplate-Label-Task", Text = DisplayText };

            // We create a panel the wraps all the controls that we've created.
            Panel progressTemplateContainer = new Panel { ID = "outerPanel", CssClass = "obtetec-wp-progressTemplateContainer-Task" };

            // This panel just acts as a table that wraps all the controls.
            // Probably serves no true purpose here in this example.
            Panel progressTemplateInner = new Panel { ID = "innerPanel", CssClass = "obtetec-wp-progressTemplateInner-Task" };

            // Image comes before the label so it renders first, both inside the inner panel.
            progressTemplateInner.Controls.Add(img);
            progressTemplateInner.Controls.Add(lblProgressIndicatorText);
            progressTemplateContainer.Controls.Add(progressTemplateInner);
            container.Controls.Add(progressTemplateContainer);
       
        }
    }
}
