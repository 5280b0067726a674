// The agent step (2) that the change, renewal, key-change and reissue pages share.
document.write(
    '<div id="step2" class="step" style="display:none"><h3>2. 经办人信息</h3>\n' +
    '<label>姓名</label><input id="jbrName"><br>\n' +
    '<label>身份证号</label><input id="jbrCardNo"><br>\n' +
    '<label>邮箱</label><input id="jbrEmail"><br>\n' +
    '<button onclick="choose(\'05\', \'img05\', \'身份证人像面\')">上传身份证人像面</button><img id="img05" style="display:none">\n' +
    '<button onclick="choose(\'06\', \'img06\', \'身份证国徽面\')">上传身份证国徽面</button><img id="img06" style="display:none"><br>\n' +
    '<button onclick="window.external.SaveJbr(fields([\'jbrName\', \'jbrCardNo\', \'jbrEmail\']))">下一步</button>\n' +
    '</div>\n');
