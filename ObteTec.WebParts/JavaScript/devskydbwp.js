// Row menu of the ObteTec DB Connect web part: record dialog (read, edit, new) and delete.
function ObteTecOpenDetailDialog(mode, id) {
    SP.UI.ModalDialog.showModalDialog({
        url: '/_layouts/ObteTecDBConnectWP/DLGDetailView.aspx?id=' + encodeURIComponent(id) + '&MODE=' + mode,
        width: 700, height: 500,
        dialogReturnValueCallback: function (result) {
            if (result == SP.UI.DialogResult.OK)
                window.location.href = window.location.href;
        }
    });
}

function OpenEntryReadyOnlyMode(webPartId, id) { ObteTecOpenDetailDialog('READ', id); }

function OpenEntryEditMode(webPartId, id) { ObteTecOpenDetailDialog('EDIT', id); }

function CreateEntry(webPartId, id) { ObteTecOpenDetailDialog('NEW', id); }

function DeleteEntry(webPartId, id) {
    if (confirm('Do you really want to delete this entry?'))
        __doPostBack(webPartId, 'DELETE:' + id);
}
