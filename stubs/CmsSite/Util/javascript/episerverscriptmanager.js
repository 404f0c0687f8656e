// The CMS's script manager (a stand-in): the page picker needs nothing from it.
