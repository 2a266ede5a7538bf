// TorriLix: the page scripts, plain fetch() calls to the controllers.

// The Identity UI sign-in form takes a user name in its Email field (see UserNameSignInFilter).
const signInName = document.getElementById('Input_Email');
if (signInName) {
    signInName.type = 'text';
    signInName.removeAttribute('data-val-email');
}

function show(text) {
    document.getElementById('message').textContent = text;
}

// Sends a request; a number, object or array body goes as JSON. A refusal is shown and thrown.
// The antiforgery token of the page (the layout's sign-out form holds one) goes in a header.
async function send(url, body, method = 'POST') {
    const json = body !== undefined && !(body instanceof URLSearchParams || body instanceof FormData);
    const token = document.querySelector('input[name=__RequestVerificationToken]').value;
    const response = await fetch(url, {
        method,
        body: json ? JSON.stringify(body) : body,
        headers: { RequestVerificationToken: token, ...(json && { 'Content-Type': 'application/json' }) }
    });
    const text = await response.text();
    if (!response.ok) {
        show(response.status === 403 ? 'Accès refusé (403).' : response.status + ' : ' + text);
        throw new Error(text);
    }
    return text ? JSON.parse(text) : null;
}

function addRow(listId, templateId) {
    document.getElementById(listId).append(document.getElementById(templateId).content.cloneNode(true));
}

// Rows can be added and removed, so the part indexes are renumbered before posting.
function slipForm() {
    const form = document.getElementById('slipForm');
    form.querySelectorAll('tbody[data-list]').forEach(body => [...body.rows].forEach((row, i) =>
        row.querySelectorAll('[name]').forEach(input => input.name = input.name.replace(/\[\d+\]/, '[' + i + ']'))));
    return new FormData(form);
}

async function saveSlip() {
    const result = await send('/WorkSlips/Save', slipForm());
    if (!result.success) {
        show(result.message);
        return;
    }
    location.href = '/WorkSlips/Details/' + result.slipId;
}

async function toggleImportant(id) {
    if (await send('/ToggleImportant', id)) location.reload();
}

async function deleteSlip(id) {
    if (confirm('Supprimer ce bon de travail ?') && await send('/WorkSlips/Delete', id, 'DELETE')) {
        location.href = '/WorkSlips';
    }
}

async function convertSlip() {
    const noEngine = prompt('Numéro du moteur rebâti :');
    if (!noEngine) return;
    const body = slipForm();
    body.append('noEngine', noEngine);
    const engine = await send('/WorkSlips/ConvertIntoRebuiltEngine', body);
    location.href = '/RebuiltEngines/Details/' + engine.id;
}

async function saveHours(workSlipId, employeId) {
    const body = new URLSearchParams({ workSlipId, employeId });
    [...document.getElementById('list-hours-' + employeId).rows].forEach((row, i) => {
        body.append(`workTimes[${i}].EmployeId`, employeId);
        body.append(`workTimes[${i}].ClientKey`, i);
        row.querySelectorAll('input').forEach(input => body.append(`workTimes[${i}].${input.name}`, input.value));
    });
    await send('/WorkSlips/SaveWorkTimes', body);
    location.reload();
}

async function deleteHour(button) {
    const row = button.closest('tr');
    const id = row.querySelector('[name=Id]').value;
    if (id === '0' || await send('/WorkSlips/DeleteWorkTime?id=' + id, undefined, 'DELETE')) {
        row.remove();
        if (id !== '0') location.reload();
    }
}

async function saveEngine(form) {
    const result = await send('/RebuiltEngines/Save', Object.fromEntries(new FormData(form)));
    if (!result.success) {
        show(result.message);
        return;
    }
    location.href = '/RebuiltEngines/Details/' + result.engineId;
}

async function deleteEngine(id) {
    if (confirm('Supprimer ce moteur ?') && await send('/RebuiltEngines/Delete', id, 'DELETE')) {
        location.href = '/RebuiltEngines';
    }
}

async function editNote(id) {
    const response = await fetch('/Notes/Edit/' + (id ?? ''));
    document.getElementById('noteEditor').innerHTML = await response.text();
}

async function noteAction(action, body) {
    const result = await send('/Notes/' + action, body);
    if (result.success) location.reload(); else show(result.message ?? 'Échec.');
}

function moveNote(button, step) {
    const row = button.closest('tr');
    const other = step < 0 ? row.previousElementSibling : row.nextElementSibling;
    if (other) step < 0 ? other.before(row) : other.after(row);
}

function saveNoteOrder() {
    const rows = [...document.querySelectorAll('#notes tr')];
    noteAction('UpdateIndexes', rows.map((row, i) => ({ id: Number(row.dataset.id), displayIndex: i })));
}

async function toggleNotifications(keepOpen) {
    const panel = document.getElementById('notifications');
    panel.hidden = !keepOpen && !panel.hidden;
    if (!panel.hidden) panel.innerHTML = await (await fetch('/Notification/GetNotifications')).text();
}

async function notificationAction(action, id) {
    await send('/Notification/' + action, new URLSearchParams({ id }));
    document.getElementById('bell').outerHTML = await (await fetch('/Notification/Bell')).text();
    toggleNotifications(true);
}
