// Web cockpit: the functions that the cockpit controls (007 Cockpit/*Control.cs) call.
// cockpitPath is set by the cockpit page to ".../runtime/0/graph/<id>/cockpit/".
var cockpitPath = '';
var displayControls = {};

function controlUrl(id, cmd) {
  return cockpitPath + 'control/' + id + '/' + cmd;
}

function initUI() {
  $('#cockpit input.button').button();
}

function booleanControlUpdate(id) {
  $.post(controlUrl(id, 'update'), { Checked: $('#' + id + '_input').prop('checked') });
}

function stringControlUpdate(id) {
  $.post(controlUrl(id, 'update'), { NewValue: $('#' + id + '_input').val() });
}

function triggerControlTrigger(id) {
  $.post(controlUrl(id, 'trigger'));
}

function registerDisplayControl(refresh, id) {
  displayControls[id] = { refresh: refresh, timer: null };
  refresh(id);
}

function displayControlRefresh(id) {
  displayControls[id].refresh(id);
}

function displayControlToggleAutoRefresh(id) {
  var c = displayControls[id];
  clearInterval(c.timer);
  c.timer = null;
  if ($('#' + id + '_autorefresh').prop('checked')) {
    var seconds = Math.max(0.1, $('#' + id + '_refreshtime').spinner('value') || 0);
    c.timer = setInterval(function () { c.refresh(id); }, 1000 * seconds);
  }
}

function displayControlChangeRefreshTime(id) {
  if (displayControls[id] && displayControls[id].timer)
    displayControlToggleAutoRefresh(id);
}

function textDisplayControlRefresh(id) {
  $.get(controlUrl(id, 'text'), function (text) { $('#' + id + '_display').text(text); }, 'text');
}

function imageDisplayControlRefresh(id) {
  $('#' + id + '_display').attr('src', controlUrl(id, 'image') + '?t=' + new Date().getTime());
}
