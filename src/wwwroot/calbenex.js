// Global functions that CalbeNex's C# calls through IJSRuntime. Load after jQuery and Bootstrap.

function ShowModal(name) {
    document.getElementById(name)?.classList.add('show');
    reportOpenModals();
}

function HideModal(name) {
    document.getElementById(name)?.classList.remove('show');
    reportOpenModals();
}

function openModals() {
    return Array.from(document.querySelectorAll('.custom-modal.show'), function (m) { return m.id; });
}

function reportOpenModals() {
    DotNet.invokeMethodAsync('CalbeNex', 'CallCSOnModalChange', openModals());
}

// Back with a dialog open closes the topmost one and tells .NET to prevent the navigation.
function onPopState() {
    var open = openModals();
    if (open.length > 0) HideModal(open[open.length - 1]);
    DotNet.invokeMethodAsync('CalbeNex', 'HandlePopStateEvent', open.length > 0);
}

function registerPopStateEvent() {
    // The same function object is added only once, however often this is called.
    window.addEventListener('popstate', onPopState);
}

// Items of the two lists can be dragged between and within them; after a drop the ids in the
// "to" list, in order, go to .NET as a JSON array with that list's id.
function ConfigDragAndDrop(fromId, toId) {
    var lists = [document.getElementById(fromId), document.getElementById(toId)];
    var dragged = null;
    lists.forEach(function (list) {
        Array.from(list.children).forEach(function (li) { li.draggable = true; });
        list.addEventListener('dragstart', function (e) {
            dragged = e.target;
            e.dataTransfer.setData('text/plain', dragged.id);
        });
        list.addEventListener('dragover', function (e) {
            if (dragged) e.preventDefault();
        });
        list.addEventListener('drop', function (e) {
            if (!dragged) return;
            e.preventDefault();
            var over = e.target.closest('li');
            if (!over) list.appendChild(dragged);
            else if (over !== dragged) {
                var r = over.getBoundingClientRect();
                list.insertBefore(dragged, e.clientY > r.top + r.height / 2 ? over.nextSibling : over);
            }
            dragged = null;
            var ids = Array.from(lists[1].children, function (li) { return li.id; });
            DotNet.invokeMethodAsync('CalbeNex', 'AfterSortableDropValue', JSON.stringify({ id: toId, value: ids }));
        });
    });
}

// The editor under elemId has a toolbar of data-action buttons, a contenteditable .visuell-view
// and a textarea .html-view; the class "code" on the editor shows the HTML view instead.
function defineRichTextBox(elemId, value) {
    var editor = document.getElementById(elemId);
    editor.querySelector('.visuell-view').innerHTML = editor.querySelector('.html-view').value = value || '';
    editor.querySelectorAll('.toolbar [data-action]').forEach(function (btn) {
        // Keeps the selection in the visual view when the button is pressed.
        btn.addEventListener('mousedown', function (e) { e.preventDefault(); });
        btn.addEventListener('click', function () {
            var action = btn.dataset.action;
            if (action === 'code') {
                editor.classList.toggle('code');
                return;
            }
            var arg = action === 'createLink' ? prompt('Link URL', 'https://') : null;
            if (action === 'createLink' && !arg) return;
            document.execCommand(action, false, arg);
            changeTextInput(elemId);
        });
    });
}

function changeTextInput(elemId) {
    var editor = document.getElementById(elemId);
    var html = editor.querySelector('.html-view').value = editor.querySelector('.visuell-view').innerHTML;
    reportRichText(elemId, html);
}

function changeHtmlInput(elemId) {
    var editor = document.getElementById(elemId);
    var html = editor.querySelector('.visuell-view').innerHTML = editor.querySelector('.html-view').value;
    reportRichText(elemId, html);
}

function reportRichText(elemId, html) {
    DotNet.invokeMethodAsync('CalbeNex', 'AfterRichTextBoxSetValue', JSON.stringify({ id: elemId, value: html }));
}

// The jQuery object of the element's nearest scrollable ancestor, else the page.
function FindScrollableParent(id) {
    var el = document.getElementById(id);
    while (el && (el = el.parentElement) && el !== document.body) {
        var overflow = getComputedStyle(el).overflowY;
        if ((overflow === 'auto' || overflow === 'scroll') && el.scrollHeight > el.clientHeight) return $(el);
    }
    return $('html, body');
}
