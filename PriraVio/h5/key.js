// Shared by the pages of the jobs on a key already issued (reissue, repair, change, renewal, keys
// of other CAs): the drivers the form found failing (LisCodes) and the key's details.
var key = {};

function setKeyInfo(str, isHr) {
    key = parse(str) || {};
    fill(key);
    if (typeof keyShown == 'function') keyShown(isHr);
}
function setKeyInfo2(str) { setKeyInfo(str); }
// The key's details as the form sent them, with the fields named taken from the page.
function keyJson(names) {
    var i;
    for (i = 0; i < names.length; i++) key[names[i]] = val(names[i]);
    return JSON.stringify(key);
}
function showNormalInfo(id) { put('chk' + id, '正常'); }
function start() {
    var codes = parse(window.external.LisCodes) || [], h = '', i;
    document.title = window.external.AppTitle;
    for (i = 0; i < codes.length; i++) h += '<div>' + codes[i] + ' <span id="chk' + codes[i] + '">异常</span></div>';
    $('checks').innerHTML = h;
    show('fix', codes.length);
    window.external.GetKeyInfo();
}
