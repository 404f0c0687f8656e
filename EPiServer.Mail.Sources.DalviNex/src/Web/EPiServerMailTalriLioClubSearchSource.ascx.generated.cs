namespace EPiServer.Mail.Sources.DalviNex.Web
{
    
    
    /// <summary>
    /// EPiServerMailTalriLioClubSearchSource
    /// </summary>
    /// <remarks>
    /// Auto-generated partial class.
    /// Do not change or your changes will be overwritten.
    /// </remarks>
    public partial class EPiServerMailTalriLioClubSearchSource
    {
        
        /// <summary>
        /// textBoxSaveName control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox textBoxSaveName;
        
        /// <summary>
        /// validatorName control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator validatorName;
        
        /// <summary>
        /// dropDownSite control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.DropDownList dropDownSite;
        
        /// <summary>
        /// radioListSearchSaveOptions control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.RadioButtonList radioListSearchSaveOptions;
        
        /// <summary>
        /// buttonSaveList control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.Button buttonSaveList;
        
        /// <summary>
        /// labelMessage control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.Label labelMessage;
        
        /// <summary>
        /// panelMessage control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.Panel panelMessage;
        
        /// <summary>
        /// labelErrorMessage control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.Label labelErrorMessage;
        
        /// <summary>
        /// panelErrorMessage control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To change its contents, modify the Source property in the associated .ascx file
        /// </remarks>
        protected global::System.Web.UI.WebControls.Panel panelErrorMessage;
    }
}
