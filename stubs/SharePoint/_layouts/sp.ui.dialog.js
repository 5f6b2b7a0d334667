// Stand-in for SharePoint 2010's modal dialog script (SP.UI.ModalDialog): opens a page in an iframe over the page.
var SP = window.SP || {};
SP.UI = SP.UI || {};
SP.UI.DialogResult = { cancel: 0, OK: 1 };
SP.UI.ModalDialog = {
    showModalDialog: function (options) {
        var box = document.createElement('div');
        box.className = 'ms-dlgContent';
        box.style.cssText = 'position:fixed;top:40px;left:40px;background:#fff;border:1px solid #888;padding:4px;z-index:1000';
        var title = document.createElement('div');
        title.className = 'ms-dlgTitle';
        title.appendChild(document.createTextNode(options.title || ''));
        var frame = document.createElement('iframe');
        frame.src = options.url + (options.url.indexOf('?') < 0 ? '?' : '&') + 'IsDlg=1';
        frame.style.width = (options.width || 600) + 'px';
        frame.style.height = (options.height || 400) + 'px';
        function close(result, value) {
            document.body.removeChild(box);
            if (options.dialogReturnValueCallback)
                options.dialogReturnValueCallback(result, value);
        }
        frame.commitPopup = function (value) { close(SP.UI.DialogResult.OK, value); };
        frame.cancelPopUp = function () { close(SP.UI.DialogResult.cancel); };
        box.appendChild(title);
        box.appendChild(frame);
        document.body.appendChild(box);
    }
};
