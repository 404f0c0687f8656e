// The CMS's edit-mode script (a stand-in): the page picker. pickPage opens the page browser, which
// writes the chosen page's ID and name into the two fields.
function pickPage(idField, nameField) {
    window.open('/UI/PageBrowser.aspx?idField=' + encodeURIComponent(idField) + '&nameField=' + encodeURIComponent(nameField), 'pageBrowser', 'height=400,width=400,scrollbars=yes');
}
