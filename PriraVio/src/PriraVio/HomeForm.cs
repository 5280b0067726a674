using ElvaRio;
using MitaVo;
using PriraVio.Ywbl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PriraVio
{
    /// <summary>
    /// 主窗口：每项业务一个按钮；按订单办理的业务取订单号框
    /// </summary>
    public class HomeForm : Form
    {
        private FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
        private ComboBox cbItem = new ComboBox { Width = 220 };
        private TextBox txtOrderId = new TextBox { Width = 220 };
        private List<string> lisTest = new List<string>();

        public HomeForm()
        {
            Name = "HomeForm";
            Text = Program.configEntity.APP_TITLE + " - " + Program.configEntity.userEntity.UserName;
            Width = 760;
            Height = 420;
            panel.Controls.Add(new Label { Text = "项目", AutoSize = true });
            panel.Controls.Add(cbItem);
            panel.Controls.Add(new Label { Text = "订单号", AutoSize = true });
            panel.Controls.Add(txtOrderId);
            panel.SetFlowBreak(txtOrderId, true);
            AddButton("单位新办", () => ShowOpenApply("01"));
            AddButton("个人新办", () => ShowOpenApply("02"));
            AddButton("订单办理", () => new ApplyForm(txtOrderId.Text).Show());
            AddButton("证书补办", () => new BBCertSqForm(Step("21"), ListError(), lisTest).Show());
            AddButton("证书补办办理", () => new BBCertForm(txtOrderId.Text).Show());
            AddButton("签章补办", () => new BBSealSqForm(Step("22"), ListError(), lisTest).Show());
            AddButton("签章补办办理", () => new BBSealForm(txtOrderId.Text).Show());
            AddButton("签章修复", () => new BBSeal2Form(Step("22"), ListError()).Show());
            AddButton("名称变更", () => new BgSqForm(Step("41"), ListError(), lisTest).Show());
            AddButton("签章变更", () => new BgSqForm(Step("42"), ListError(), lisTest).Show());
            AddButton("副锁加章", () => new BgSqForm(Step("12"), ListError(), lisTest).Show());
            AddButton("变更办理", () => new BgForm(txtOrderId.Text).Show());
            AddButton("签章变更受理", () => new BgSLForm(Step("42"), ListError()).Show());
            AddButton("证书展期", () => new DeferForm(Step("03"), ListError(), lisTest).Show());
            AddButton("展期申请", () => new DeferApplyForm(Step("03"), ListError(), "", lisTest).Show());
            AddButton("签章申请", () => new SealApplyForm(Step("32"), ListError()).Show());
            AddButton("其他CA换锁", () => new HSForm(Step("05")).Show());
            AddButton("退回订单重新提交", () => new CxTjForm(txtOrderId.Text).Show());
            AddButton("驱动检测", () => new JianCeForm(ListError()).Show());
            Controls.Add(panel);
            ItemApi.BindCb(cbItem, Program.configEntity.Access_Token);
        }

        private void AddButton(string text, Action open)
        {
            Button btn = new Button { Text = text, AutoSize = true };
            btn.Click += (s, e) => open();
            panel.Controls.Add(btn);
        }

        /// <summary>
        /// 业务类型；客户类型取锁内证书（无证书时为单位）
        /// </summary>
        private StepEntity Step(string trafficType, string cusType = null)
        {
            return new StepEntity { trafficType = trafficType, cusType = cusType ?? Program.configEntity.lisCert.Select(u => u.CusType).FirstOrDefault() ?? "01", orderSource = Program.configEntity.OrderSource };
        }

        /// <summary>
        /// 检测驱动：未安装或版本不对的插件检测码
        /// </summary>
        private List<string> ListError()
        {
            List<string> listError = new List<string>();
            lisTest.Clear();
            foreach (ZhushouNewPlugEntity entity in CacheApi.ZhushouNewPlugList().data ?? new List<ZhushouNewPlugEntity>())
            {
                lisTest.Add(entity.test);
                if (Expand.TestZhushouNewPlug(entity) == 0 && !listError.Contains(entity.test))
                {
                    listError.Add(entity.test);
                }
            }
            return listError;
        }

        /// <summary>
        /// 新办：单位或个人
        /// </summary>
        public void ShowOpenApply(string custype)
        {
            string id = Convert.ToString(cbItem.SelectedValue);
            if (custype == "01")
            {
                new ApplyDwForm(Step("01", custype), id).Show();
            }
            else
            {
                new ApplyGrForm(Step("01", custype), id).Show();
            }
        }
    }
}
