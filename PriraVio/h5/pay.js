// The steps after the package that the change, renewal and key-change pages share: invoice (4),
// payment (5, 6), the job itself (7), the end (10), transfer (11), success and the service link.
document.write(
    '<div id="step4" class="step" style="display:none"><h3>4. 发票</h3>\n' +
    invoiceFields +
    '<div id="divTj"><button onclick="show(\'divTj\', 0); window.external.SaveFp(fields([\'needfp\', \'gmfMc\', \'gmfNssbh\', \'gmfDz\', \'gmfDh\', \'gmfYh\', \'gmfZh\', \'gmfDzyx\', \'sendLx\', \'sendName\', \'sendTel\', \'sendAddres\']))">下一步</button></div>\n' +
    '</div>\n' +
    '\n' +
    '<div id="step5" class="step" style="display:none"><h3>5. 支付方式</h3>\n' +
    '<button onclick="showLayer(); window.external.CreateOrder(\'01\')">扫码支付</button>\n' +
    '<button onclick="showLayer(); window.external.GetTransferPay()">对公转账</button>\n' +
    '</div>\n' +
    '<div id="step6" class="step" style="display:none"><h3>6. 扫码支付</h3>\n' +
    '<img id="qrcode" style="display:none"><br>\n' +
    '<button onclick="window.external.ReQrCode()">刷新二维码</button>\n' +
    '</div>\n' +
    '<div id="step7" class="step" style="display:none"><h3>7. 办理</h3>支付完成。\n' +
    '<button onclick="showLayer(); window.external.DeferCert()">办理</button>\n' +
    '</div>\n' +
    '<div id="step10" class="step" style="display:none"><h3>完成</h3>订单已提交，请等待审核。</div>\n' +
    '<div id="step11" class="step" style="display:none"><h3>对公转账</h3>\n' +
    '<label>户名</label><span id="accountName"></span><br>\n' +
    '<label>账号</label><span id="accountNumber"></span><br>\n' +
    '<label>开户行</label><span id="bank"></span><br>\n' +
    '<button onclick="choose(\'31\', \'img31\', \'转账凭证\')">上传转账凭证</button><img id="img31" style="display:none"><br>\n' +
    '<button onclick="showLayer(); window.external.CreateOrder(\'09\')">提交订单</button>\n' +
    '</div>\n' +
    '<div id="success" style="display:none">办理成功。<button onclick="window.external.CloseForm()">关闭</button></div>\n' +
    '\n' +
    '<div id="kfbox" style="display:none"><a href="#" onclick="window.external.OpenUrl(kf); return false">办理须知 / 联系客服</a></div>\n');
