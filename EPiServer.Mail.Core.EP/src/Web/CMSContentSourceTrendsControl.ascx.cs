/*
 * Plots per-message mail statistics for a CMS page and lets the user switch which statistic is
 * shown. A host sets MessageCollection, TrendMode and ChartTitle and then calls GenerateChart,
 * which rebuilds the titles and plots one point per message. Page_Init fills the mode drop-down
 * with five options. When the selection changes, the handler reloads the current page's child
 * messages and regenerates the chart. All of these share the three private fields, so any value a
 * host sets before a postback is replaced by the handler's values.
 */
namespace EPiServer.Mail.Core.EP.Web
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using ComponentArt.Charting;

    using EPiServer.Core;
    using EPiServer.Common.Globalization;

    /// <summary>
    ///Trends chart control for CMS content source, shows mail statistics for some page
    /// </summary>
    public class CMSContentSourceTrendsControl : UserControlBase
    {
        /// <summary>
        /// The translated default title is read once, when the control is constructed.
        /// </summary>
        private string m_chartTitle = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.tabTrends");
        /// <summary>
        /// Trend modes 1 to 5 must match both the drop-down item values and the cases in FillChart.
        /// </summary>
        private int m_trendMode = 1;
        /// <summary>
        /// Stays null until the property setter or the drop-down handler assigns it; GenerateChart
        /// does nothing while it is null or empty.
        /// </summary>
        private MessageCollection m_messageCollection;

        protected PlaceHolder chartHolder;
        protected DropDownList dropDownListTrendMode;
        protected WebChart chartTrends;
        protected CMSContentSourceMailListControl mailListControl;

        #region Public properties
        /// <summary>
        /// Gets or sets the messege collection.
        /// </summary>
        /// <value>Default is null.</value>
        public MessageCollection MessageCollection
        {
            set
            {
                this.m_messageCollection = value;
                // The same collection is also passed to the embedded mail list, so the list and
                // the chart always show the same messages; mailListControl must already exist when
                // this setter runs.
                mailListControl.MessageCollection = value;
            }
        }

        /// <summary>
        /// Gets or sets the chart title
        /// </summary>
        public string ChartTitle
        {
            set
            {
                this.m_chartTitle = value;
            }
        }

        /// <summary>
        /// Gets or sets the trend mode.
        /// </summary>
        /// <value>Default is send mail history</value>
        public int TrendMode
        {
            set
            {
                this.m_trendMode = value;
            }
        }
        #endregion

        #region Web events
        protected void Page_Init(object sender, EventArgs e)
        {
        	// Filling during Init, before posted values are applied, lets the posted selection
        	// match an existing item on postback.
        	this.FillDropDown(dropDownListTrendMode);
        }

		protected void Page_Load(object sender, EventArgs e)
		{
		}
        #endregion

        #region Private methods
        private void FillDropDown(DropDownList dropDownList)
        {
            // The item values "1" to "5" are parsed back into m_trendMode by the change handler,
            // so they must stay in step with the FillChart cases.
            dropDownList.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelNumberOfOpenedMessages"), "1"));
            dropDownList.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelNumberOfUniqueOpenedMessages"), "2"));
            dropDownList.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelNumberOfLinkClicks"), "3"));
            dropDownList.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelNumberOfBouncedMessages"), "4"));
            dropDownList.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelNumberOfRecipients"), "5"));
        }

        public void GenerateChart()
        {
            // With no messages the chart is not built and chartHolder keeps whatever visibility it
            // already has.
            if ((m_messageCollection != null) && (m_messageCollection.Count > 0))
            {	
                this.InitChart(m_chartTitle);
                
                this.FillChart(m_messageCollection, m_trendMode);
                chartHolder.Visible = true;
            }
        }

        private void InitChart(string titleText)
		{
            // clear prev. data
            // chart titles
            chartTrends.Titles.Clear();

			// Titles are cleared first so that repeated calls, for example after each drop-down
			// change, do not stack duplicate titles.
			ChartTitle mainTitle = new ChartTitle(titleText);
			mainTitle.Font = new Font("Tahoma", 20);
			chartTrends.Titles.Add(mainTitle);

			ChartTitle xAxisTitle = new ChartTitle(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelMailNumber"));
			xAxisTitle.Position = TitlePosition.Bottom;
			chartTrends.Titles.Add(xAxisTitle);
			
            ChartTitle yAxisTitle = new ChartTitle(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.labelQuantity"));
			yAxisTitle.Position = TitlePosition.Left;
			chartTrends.Titles.Add(yAxisTitle);

            Axis yAxis = chartTrends.CoordinateSystem.YAxis;
            yAxis.Scale = 1;
            yAxis.CoordinateStep = 1;

		}

    	protected void DropDownListTrendMode_OnSelectedIndexChanged(object sender, EventArgs e)
		{
            // Only a page that exists and has no pending publish reloads its messages; otherwise
            // the selection change leaves the chart unchanged.
            if (base.CurrentPage != null && base.CurrentPage.PendingPublish == false)
            {
                MessageCollection trendsMessageCollection = CMSContentSourceHandler.GetMessagesChildrenByPageReference(base.CurrentPage.PageLink);

                m_trendMode = Convert.ToInt32(dropDownListTrendMode.SelectedValue);
                // The visible text of the selected option becomes the chart title, so the title
                // always names the plotted statistic.
                m_chartTitle = dropDownListTrendMode.SelectedItem.Text;

                m_messageCollection = trendsMessageCollection;

                GenerateChart();
            }
		}

		/// <summary>
		/// For three messages, x becomes 1, 2, 3 (positions in collection order) and y becomes the
		/// chosen count for each message. A mode outside 1 to 5 still fills x but leaves y empty.
		/// </summary>
		private void FillChart(MessageCollection messageCollection, int trendMode)
	    {
            ArrayList mailNumberArr = new ArrayList();
            ArrayList countArr = new ArrayList();

    		for (int i = 0; i < messageCollection.Count; i++) 
    		{
    			mailNumberArr.Add(i + 1);					
				switch (trendMode)
				{
				    case 1:
				        countArr.Add(messageCollection[i].NumOfOpened);
                        break;
				    case 2:
				        countArr.Add(messageCollection[i].NumOfUniqueOpened);
                        break;
                    case 3:
                        countArr.Add(messageCollection[i].NumOfClicks);
                        break;
                    case 4:
                        countArr.Add(messageCollection[i].NumBounced);
                        break;
				    case 5:
				        countArr.Add(messageCollection[i].NumOfRecipients);
                        break;				        
				}
    			
    		}
            // The two lists are registered with the chart under the names "x" and "y".
            chartTrends.DefineValue("x", mailNumberArr);
            chartTrends.DefineValue("y", countArr);

	    }
        #endregion

    }
}
