/*
 * Runs one order's new-issue workflow from an embedded HTML page. The form loads the order, its
 * business records and its package products in the background, then hosts a local page that calls
 * back into the form's public members through ObjectForScripting. When the page confirms, BanLi
 * either issues a certificate with ApplyCert, which on success chains into one of three seal
 * flows, or runs a seal flow alone; otherwise it returns the order with a reason. Background steps
 * write their outcomes into RetEntity fields, and each completion delegate reads those fields in
 * step order so the first failed step is the one reported. Most failures show a warning and close
 * the form, while success calls the page's showSuccess script.
 */
using ElvaRio;
using MitaVo;
using SyreRen.CFCA;
using SyreRen.Cert;
using SyreRen.Common;
using SyreRen.Form;
using SyreRen.KingGrid;
using SyreRen.BrabeNix;
using SyreRen.SytaVan;
using SyreRen.USB;
using SyreRen.Xml;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
	/// <summary>
	/// 审批业务窗体
	/// </summary>
	[ComVisibleAttribute(true)]
	public partial class ApplyForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Order id given to the second constructor; GetOrderDetail and the certificate flow's
		/// status update both send it to the server.
		/// </summary>
		private string orderid;
		/// <summary>
		/// Public members of this form can be reached from the hosted page's script once SetDetail
		/// assigns ObjectForScripting; AppTitle joins the configured title and app name with no
		/// separator.
		/// </summary>
		public string AppTitle => Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
		public string FileUrl => Program.configEntity.FileUrl;
		/// <summary>
		/// JSON of the loaded order, filled by SetDetail before the page is opened.
		/// </summary>
		public string OrderStr { get; set; }
		/// <summary>
		/// The ret* fields carry results from background delegates to completion delegates; they
		/// are replaced only where a method assigns a new value, so a check reads whatever the last
		/// call left there.
		/// </summary>
		private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
		private RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
		private RetEntity<YwEntity> retNewestYwEntity = new RetEntity<YwEntity>();
		private RetEntity<List<YwEntity>> retYwListEntity = new RetEntity<List<YwEntity>>();
		/// <summary>
		/// First product typed "01"; when present, BanLi issues a certificate first, and when null
		/// it runs a seal flow alone.
		/// </summary>
		private ProductEntity productCFCAEntity;
		/// <summary>
		/// First product typed "02", "05" or "22"; the type picks the seal flow, and null skips the
		/// seal images and sets IsShow false.
		/// </summary>
		private ProductEntity productXSEntity;
		private OrderEntity orderEntity;
		/// <summary>
		/// Cleared by SetDetail when the package has no seal product.
		/// </summary>
		public bool IsShow { get; set; } = true;
		/// <summary>
		/// Set true by BanLi just before the certificate flow starts.
		/// </summary>
		public bool IsBgCert { get; set; } = false;
		private string sCert = "";
		/// <summary>
		/// Request mode sent as CFCAEntity.ApplyName. Only "ApplyAndDownload" fills the period,
		/// template, subscriber and identity fields. ApplyCert's completion switches it to
		/// "RenewAndDownload" after an install failure or to "ModifyAndDownload" after a successful
		/// install, so a later call on this instance uses that mode.
		/// </summary>
		private string CFCAApplyName = "ApplyAndDownload";
		private string serialNo = "";
		private RetEntity<IList<CAEntity>> retCAListEntity = new RetEntity<IList<CAEntity>>();
		private RetEntity<CAEntity> retCAEntity = new RetEntity<CAEntity>();
		private string XsApplyName = "Modify";
		/// <summary>
		/// Seal request built by GetSealModel; ApplyXsSeal later stores businessid and keysn from
		/// the server reply on it.
		/// </summary>
		private XsSealEntity model;
		/// <summary>
		/// Passed to SetParam of both KingGrid parameter objects; nothing in this class assigns it
		/// after its initializer.
		/// </summary>
		private string KGType = "";
		private RetEntity<string> retCsrEntity = new RetEntity<string>();
		private RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
		private RetEntity<string> retInstallCertEntity = new RetEntity<string>();
		private RetEntity<object> retObjCertEntity = new RetEntity<object>();
		private RetEntity<object> retObjEntity = new RetEntity<object>();
		public ApplyForm(StepEntity stepEntity)
		{
			InitializeComponent();

		}

		/// <summary>
		/// Loads the order for the given id and shows the browser panel, with the seal pictures on
		/// panel2 behind it.
		/// </summary>
		public ApplyForm(string _orderid)
		{
			InitializeComponent();
			orderid = _orderid;
			// Seal labels start empty; seal-name building in the seal flows skips any label whose
			// text is still empty, so only labels filled after this point count.
			labSeal101.Text = labSeal102.Text = labSeal103.Text = "";
			// Both panels dock Fill; bringing panel1 forward puts the web page on top of the seal
			// picture panel.
			panel1.BringToFront();
			// Loading starts in the background, so the constructor returns before the order
			// arrives.
			GetOrderDetail();

			// Overrides the designer's ShowInTaskbar false and its caption.
			ShowInTaskbar = true;
			this.Text = "新办";
		}

		/// <summary>
		/// Public so the hosted page can close the form.
		/// </summary>
		public void CloseForm()
		{
			this.Close();
		}

		public void GetOrderDetail()
		{
			// The first delegate makes the server calls, the second reads the result fields they
			// filled, and the third receives exceptions.
			BackWorkHelper.Run(() =>
			{
				// The later calls run only when the order call returns "200"; otherwise the other
				// result fields keep their earlier values and the completion reports the order
				// failure.
				retOrderEntity = OrderApi.GetOrderDetail(orderid, Program.configEntity.Access_Token);

				if (retOrderEntity.code == "200")
				{
					orderEntity = retOrderEntity.data;

					//获取订单业务
					var ywParmModel = new YwEntity();
					ywParmModel.orderId = orderEntity.orderid;
					retYwListEntity = OrderApi.GetYwList(ywParmModel, Program.configEntity.Access_Token);

					// Products come from the order's package id, and they decide which issuing
					// flows run.
					retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
					retNewestYwEntity = YwApi.GetNewestYw(orderEntity.orderid, Program.configEntity.Access_Token);
				}
			}, () =>
			{
				// Checks run in a fixed order: newest business, business list, then product list.
				// The first two stop only on code "500"; any other code passes through to the
				// product check, which needs "200".
				if (retOrderEntity.code == "200")
				{
					orderEntity = retOrderEntity.data;
					if (retNewestYwEntity.code == "500")
					{
						FormHelper.ShowWarning(retNewestYwEntity.msg, "订单最新业务详情获取");
						this.Close();
					}
					else if (retYwListEntity.code == "500")
					{
						FormHelper.ShowWarning(retYwListEntity.msg, "订单业务获取");
						this.Close();
					}
					else if (retProductListEntity.code == "200")
					{
						// FirstOrDefault leaves a field null when no product has a matching type,
						// and SetDetail and BanLi treat null as not being in this package.
						productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
						productXSEntity = retProductListEntity.data.Where(u => u.type == "02" || u.type == "05" || u.type == "22").FirstOrDefault();
						SetDetail();
					}
					else
					{
						FormHelper.ShowWarning(retProductListEntity.msg, "订单产品列表获取失败");
						this.Close();
					}
				}
				else
				{
					FormHelper.ShowWarning(retOrderEntity.msg, "订单详情获取");
					this.Close();
				}
			}, (ex) =>
			{
				FormHelper.ShowWarning(ex.Message, "订单详情获取");
				this.Close();
			});
		}

		/// <summary>
		/// Fills the seal pictures, then publishes the order JSON and opens the local page.
		/// </summary>
		private void SetDetail()
		{
			if (productXSEntity != null)
			{
				// Customer type "01" loads order files of types "11", "12" and "13" into the three
				// seal boxes; any other type loads only "14" and "18" into the first two, leaving
				// the third label empty.
				if (orderEntity.custype == "01")
				{
					PicHelper.LoadLabImg(picSeal101, labSeal101, orderEntity.orderFiles, "11", Program.configEntity.FileUrl);//公章
					PicHelper.LoadLabImg(picSeal102, labSeal102, orderEntity.orderFiles, "12", Program.configEntity.FileUrl);//法人章
					PicHelper.LoadLabImg(picSeal103, labSeal103, orderEntity.orderFiles, "13", Program.configEntity.FileUrl);
				}
				else
				{
					PicHelper.LoadLabImg(picSeal101, labSeal101, orderEntity.orderFiles, "14", Program.configEntity.FileUrl);
					PicHelper.LoadLabImg(picSeal102, labSeal102, orderEntity.orderFiles, "18", Program.configEntity.FileUrl);
				}
			}
			else
			{
				IsShow = false;
			}
			// Serialized before the page is opened, so the script can read OrderStr once it loads.
			OrderStr = JsonConvert.SerializeObject(orderEntity);
			// The page path is built from the app base directory, so the h5 folder must sit next
			// to the executable.
			webBrowser1.Url = new System.Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/apply.html");
			// ObjectForScripting needs the COM-visible attribute on this class; after this the
			// page script can call BanLi, OpenUrl and CloseForm and read the public properties.
			webBrowser1.ObjectForScripting = this;
		}

		#region 证书新办
		/// <summary>
		/// Runs the certificate issue in the background: pick the medium, check the key's history,
		/// generate a key-pair request on the device, request and download the certificate, install
		/// it, record the business, then either finish the order or chain into a seal flow.
		/// </summary>
		private void ApplyCert()
		{
			BackWorkHelper.Run(() =>
			{
				retCAListEntity = CAApi.GetCAList(Program.configEntity.APP_ID, "01", Program.configEntity.Access_Token);
				if (retCAListEntity.code == "200")
				{
					// The early returns below write code "500" into retCAEntity, so the completion
					// reports those problems under the medium heading.
					retCAEntity = CAApi.GetCAEntity(retCAListEntity.data, false);
					if (retCAEntity.code == "200")
					{
						CryptoAgentHelper caHelper;
						// Item "42" skips the key-number and issue-history checks.
						if (orderEntity.itemid != "42")
						{
							#region 锁信息
							string keyNo = retCAEntity.data.keyNo;
							if (string.IsNullOrEmpty(keyNo))
							{
								retCAEntity.code = "500";
								retCAEntity.msg = "锁号获取失败";
								return;
							}

							//锁发证记录查询
							RetEntity<List<CertCxEntity>> retCFCA_CZ = OrderApi.GetCFCAList(new CFCAParmEntity() { keyno = keyNo }, Program.configEntity.Access_Token, "history2");
							if (retCFCA_CZ.code != "200")
							{
								retCAEntity.code = "500";
								retCAEntity.msg = "获取发证记录失败";
								return;
							}
							// A key is refused if any history record has status "4" and a
							// noafterdate still in the future; a status "4" record ending next
							// year blocks it, while one that ended last month does not.
							if (retCFCA_CZ.data.Count > 0 && retCFCA_CZ.data.Where(u => u.status == "4" && DateTime.Parse(u.noafterdate) > DateTime.Now).ToList().Count > 0)
							{
								retCAEntity.code = "500";
								retCAEntity.msg = "提示当前锁已被使用，无法新发证书，请更换！";
								return;
							}
							#endregion
						}
						#region 生成p10
						caHelper = new CryptoAgentHelper();
						// The request is generated with the first configured CSP, which is also
						// the CSP whose old containers are removed after a successful install.
						caHelper.cspName = Program.configEntity.lisCsp[0];
						// The name test is case-insensitive: "SM2" anywhere in the name selects a
						// 256-bit SM2 key, and anything else keeps the helper's default algorithm
						// with a 2048-bit length.
						if (productCFCAEntity.name.ToLower().IndexOf("sm2") > -1)
						{
							caHelper.keyAlg = "SM2";
							caHelper.keyLength = 256;
						}
						else
						{
							caHelper.keyLength = 2048;
						}
						retCsrEntity = caHelper.PKCS10Requisition();
						#endregion
						if (retCsrEntity.code == "200")
						{
							#region  CFCAParam
							CFCAEntity cFCAEntity = new CFCAEntity();
							cFCAEntity.ApplyName = CFCAApplyName;
							cFCAEntity.KeyLength = caHelper.keyLength;
							cFCAEntity.Csr = retCsrEntity.data;
							if (CFCAApplyName == "ApplyAndDownload")
							{
								// Validity in months: year "2" with freemonth "3" gives 27.
								cFCAEntity.Period = (int.Parse(orderEntity.year) * 12) + int.Parse(orderEntity.freemonth);
								cFCAEntity.TemplateId = productCFCAEntity.remark;
								RetEntity<ItemEntity> resCAItem = ItemApi.GetItemByID(orderEntity.itemid, Program.configEntity.Access_Token);
								if (resCAItem.code == "200")
								{
									// dnExt is appended to the customer name after its "@zjhm"
									// placeholder is replaced with the customer's id number; a
									// blank dnExt leaves the name as it is.
									if (!string.IsNullOrEmpty(resCAItem.data.dnExt.Trim()))
									{
										cFCAEntity.SubscriberName = orderEntity.cusname + resCAItem.data.dnExt.Replace("@zjhm", orderEntity.cuszjhm);
									}
									else
									{
										cFCAEntity.SubscriberName = orderEntity.cusname;
									}
								}
								else
								{
									// An item lookup failure is written into retCsrEntity, so the
									// completion reports it under the request-generation heading.
									retCsrEntity.code = resCAItem.code;
									retCsrEntity.msg = resCAItem.msg;
									return;
								}

								// cuszjlx and rylx are "_"-separated pairs: the type sent here is
								// the part after the first "_", so "a_b" gives "b", while
								// ExtensionInfo takes the part of rylx before it.
								cFCAEntity.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
								cFCAEntity.IdentificationNo = orderEntity.cuszjhm;
								cFCAEntity.Email = orderEntity.jbrEmail;
								cFCAEntity.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
							}
							// A 32-character hex id (a GUID without hyphens), shared by the
							// download call and the business record below so both refer to the
							// same business.
							string ywid = Guid.NewGuid().ToString().Replace("-", "");
							retApplyCertEntity = CFCAApi.DownloadCert(cFCAEntity, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);

							#endregion
							if (retApplyCertEntity.code == "200")
							{
								#region 写入证书
								// The order status is updated as soon as the certificate is
								// downloaded, before the install result is known.
								OrderApi.UpdateOrderStatus(orderid, Program.configEntity.Access_Token);
								serialNo = retApplyCertEntity.data.SerialNo;
								retInstallCertEntity = caHelper.InstallCert(retApplyCertEntity.data);

								YwEntity ywModel = new YwEntity();
								ywModel.ywid = ywid;
								ywModel.orderId = orderEntity.orderid;
								ywModel.ywType = "01";
								// The record is keyed on the order's old key number.
								ywModel.keyno = orderEntity.oldkeyno;
								ywModel.ywlx = orderEntity.ordertype;
								if (retInstallCertEntity.code == "200")
								{
									#region 写入锁成功，加入吊销列表
									ywModel.status = "1";
									// The task is started and not awaited, so its result never
									// reaches the completion.
									Task task = new Task(() =>
									{
										//加入吊销名单
										CFCAApi.AddCertCrl(retApplyCertEntity.data, Program.configEntity.Access_Token);
									});
									task.Start();
									#endregion
								}
								else
								{
									// An install failure is recorded with status "8" and the
									// installer's message, and the record is still sent to the
									// server.
									ywModel.status = "8";
									ywModel.bz = retInstallCertEntity.msg;
								}
								retObjCertEntity = YwApi.UpdaetYw(ywModel, Program.configEntity.Access_Token);
								#region 更新订单
								// Old containers are removed, and the order or seal work goes
								// ahead, only when both the install and the business update
								// returned "200".
								if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
								{
									#region 删锁
									KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, caHelper.cspName);
									#endregion
									if (productXSEntity == null)
									{
										orderEntity.ybsl = "1";
										// Status becomes "10" when num equals ybsl as strings and
										// "7" otherwise: num "1" gives "10", and num "2" gives
										// "7".
										orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
										retObjCertEntity = OrderApi.UpdaetOrderYbsl2(orderEntity, Program.configEntity.Access_Token);
									}
									else
									{
										// Seal flows run inside the same background delegate and
										// report through retObjEntity, which the completion checks
										// only when a seal product exists.
										if (productXSEntity.type == "02")
										{
											ApplyXsSeal();
										}
										else if (productXSEntity.type == "05")
										{
											ApplyKGSeal();
											// Contains on the CSP list compares whole entries, so
											// each branch runs only when a configured entry equals
											// that text, and the first matching branch wins.
											if (Program.configEntity.lisCsp.Contains("HSIC SKF CSP For HD Provider"))
											{
												SKFHelper.RepaireLicensed("SKF_APP.dll");
											}
											else if (Program.configEntity.lisCsp.Contains("30686"))
											{
												SKFHelper.RepaireLicensed(@"C:\Program Files (x86)\HTDriver\30686\GEA.dll");
											}
											else if (Program.configEntity.lisCsp.Contains("GM3000"))
											{
												SKFHelper.RepaireLicensed("mtoken_gm3000.dll");
											}
										}
										else if (productXSEntity.type == "22")
										{
											ApplySytaVanSeal();
										}
									}

								}
								#endregion
								#endregion
							}
						}
					}
				}
			}, () =>
			{
				// Checked in the order the steps run, so the earliest failed step is reported;
				// later steps' fields are read only once every earlier one passed.
				if (retCAListEntity.code != "200")
				{
					FormHelper.ShowWarning(retCAListEntity.msg, "介质获取");
					this.Close();
				}
				else if (retCAEntity.code != "200")
				{
					FormHelper.ShowWarning(retCAEntity.msg, "介质获取");
					this.Close();
				}
				else if (retCsrEntity.code != "200")
				{
					FormHelper.ShowWarning(retCsrEntity.msg, "p10生成");
					this.Close();
				}
				else if (retApplyCertEntity.code != "200")
				{
					FormHelper.ShowWarning(retApplyCertEntity.msg, "证书申请");
					this.Close();
				}
				else if (retInstallCertEntity.code != "200")
				{
					FormHelper.ShowWarning(retInstallCertEntity.msg, "证书写入");
					// The mode change affects a later ApplyCert on this instance and is set just
					// before closing.
					CFCAApplyName = "RenewAndDownload";
					this.Close();
				}
				else
				{
					// After a successful install, the next request from this instance is a
					// modify-and-download.
					CFCAApplyName = "ModifyAndDownload";
					if (retObjCertEntity.code != "200")
					{
						FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
						this.Close();
					}
					else if (productXSEntity == null)
					{
						webBrowser1.Document.InvokeScript("showSuccess");
					}
					else if (retObjEntity.code != "200")
					{
						FormHelper.ShowWarning("签章新办失败：" + retObjEntity.msg, "签章新办");
						this.Close();
					}
					else
					{
						webBrowser1.Document.InvokeScript("showSuccess");
					}
				}
			}, (ex) =>
			{
				FormHelper.ShowWarning(ex.Message, "新办");
				this.Close();
			});
		}

		private void ApplySytaVanSeal()
		{
			// A fresh result, so a message set below is not mixed with an earlier step's result.
			retObjEntity = new RetEntity<object>();
			try
			{
				// Certificates are read from devices with these three CSP names.
				var lscsp = new List<string> { "HaiTai Cryptographic Service Provider 30686", "HSIC SKF CSP For HD Provider", "Longmai GM3000 for CFCA CSP V1.1" };
				var resCertificate = OneCertHelper.GeCerttList(lscsp);
				CertificateModel certModel = null;
				if (resCertificate.code == "200" && resCertificate.data.Count > 0)
				{
					// Picks the first certificate whose usage is the signing one.
					certModel = resCertificate.data.Where(u => u.UserAge == "签名").FirstOrDefault();
				}
				else
				{
					// Only the message is copied; code keeps the value a new RetEntity has.
					retObjEntity.msg = resCertificate.msg;
					return;
				}

				Hashtable ht = new Hashtable();
				// The order request carries the Base64 certificate and the device serial number.
				ht.Add("base64Cert",certModel.Content);
				ht.Add("keySn", certModel.DeviceSN);
				retObjEntity = SytaVanSealHelper.CreateSealOrder(ht, Program.configEntity.Access_Token);//申请订单
				if (retObjEntity.code != "200")
				{
					return;
				}
				// The order id returned here names the seal order to write and is stored in bz of
				// the business record.
				string orderId = retObjEntity.data.ToString();//订单号

				// Non-empty labels are joined with "|" and the trailing "|" is trimmed, so "A",
				// "B" and an empty label give "A|B".
				string sealName = "";
				if (!string.IsNullOrEmpty(labSeal101.Text))//法定代表人公章或个人名章
				{
					sealName += labSeal101.Text + "|";
				}
				if (!string.IsNullOrEmpty(labSeal102.Text))//法定代表人印鉴
				{
					sealName += labSeal102.Text + "|";
				}
				if (!string.IsNullOrEmpty(labSeal103.Text))//法定代表人签名
				{
					sealName += labSeal103.Text + "|";
				}
				sealName = sealName.Trim('|');

				// The WriteSeal result decides both the JHSeal call and the record step; JHSeal's
				// own result is not checked.
				retObjEntity = SytaVanSealHelper.WriteSeal(orderId, sealName, Program.configEntity.Access_Token, true);//写入印章到锁
				if (retObjEntity.code == "200")
				{
					SealReqModel reqModel = new SealReqModel();
					reqModel.keySn = certModel.SerialNumber;
					reqModel.userName = orderEntity.cusname;
					reqModel.phone = orderEntity.jbrTelphone;
					reqModel.certBase64 = certModel.Content;
					reqModel.isVirtual = "1";
					SytaVanSealHelper.JHSeal(reqModel, sealName);
				}
				#region 业务流程数据
				if (retObjEntity.code == "200")
				{
					YwEntity ywModel = new YwEntity();
					ywModel.ywid = Guid.NewGuid().ToString().Replace("-", "");
					ywModel.xsXml = "";
					ywModel.orderId = orderEntity.orderid;
					ywModel.ywType = productXSEntity.type;
					// The record stores the device serial as keyno and the certificate serial as
					// serialno.
					ywModel.keyno = certModel.DeviceSN;
					ywModel.serialno = certModel.SerialNumber;
					ywModel.productId = productXSEntity.id;
					ywModel.ywlx = "01";
					ywModel.status = "1";
					ywModel.bz = orderId;
					retObjEntity = YwApi.AddXsYw(ywModel, Program.configEntity.Access_Token);
					if (retObjEntity.code == "200")
					{
						// ybsl counts finished items: "1" becomes "2", and status goes to "10"
						// once it equals num.
						orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
						orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
						retObjEntity = OrderApi.UpdaetOrderYbsl2(orderEntity, Program.configEntity.Access_Token);
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Exceptions end here, so a failure reaches the caller only through
				// retObjEntity.msg.
				retObjEntity.msg = "错误：" + ex.Message;
			}
		}


		/// <summary>
		/// Registers a license for the order's months on the first certificate's device through
		/// KingGridRegister, then writes it with KingGridWebApi. It clears existing ordinary seals
		/// when the key info reports a true result, adds the labelled seals and records the
		/// business. Exceptions are not caught here and go to the caller's error delegate.
		/// </summary>
		private void ApplyKGSeal()
		{
			retObjEntity = new RetEntity<object>();
			var lscsp = new List<string> { "HaiTai Cryptographic Service Provider 30686", "HSIC SKF CSP For HD Provider", "Longmai GM3000 for CFCA CSP V1.1" };
			var resCertificate = OneCertHelper.GeCerttList(lscsp);
			if (resCertificate.code == "200" && resCertificate.data.Count > 0)
			{
				// Uses the first certificate read, whatever its usage.
				var certModel = resCertificate.data[0];
				#region 查询授权
				KingGridVerifyParam searchParamModel = new KingGridVerifyParam();
				searchParamModel.KeySN = certModel.DeviceSN;
				searchParamModel.SetParam(KGType);
				RetEntity<KingGridVerifyRes> resVerifyRegistered = KingGridRegister.VerifyRegistered(searchParamModel);
				#endregion
				#region 信控授权
				if (resVerifyRegistered.code == "200")
				{
					string BuildAuthInfo = "";
					bool isBu = false;
					// Requested months start as year*12 + freemonth; 1 year with 0 free months is
					// 12.
					int months = (int.Parse(orderEntity.year) * 12) + int.Parse(orderEntity.freemonth);
					if (resVerifyRegistered.data.result)
					{
						// For an existing registration, the interval DateHelper reports up to its
						// expireDate is subtracted. If it reports 5 for a 12-month order, 7 more
						// months are registered. If it reports 14, months drop to 0 and the
						// existing auth data is reused with no new registration.
						int m = DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(resVerifyRegistered.data.expireDate), "M");
						months = months - m;
						if (months > 0)
						{
							isBu = true;
						}
						else
						{
							months = 0;
						}

						BuildAuthInfo = resVerifyRegistered.data.data;
					}
					else
					{
						// An unregistered device gets a registration for the full month count.
						isBu = true;
					}
					if (isBu)
					{
						KingGridRegisterParam sendParamModel = new KingGridRegisterParam();
						sendParamModel.KeySN = certModel.DeviceSN;
						sendParamModel.Number = months.ToString();//注册月份
						sendParamModel.ClientName = certModel.SubjectCN;
						sendParamModel.SetParam(KGType);

						var res = KingGridRegister.BuildAuthRegister(sendParamModel);

						// Both the call code and the result flag must succeed.
						if (res.code != "200" || !res.data.result)
						{
							retObjEntity.msg = "授权失败！";
							return;
						}
						BuildAuthInfo = res.data.data;
					}
					#endregion

					#region 登录金格
					// GetCaller returns a handle string that every later KingGridWebApi call takes
					// as its first argument.
					retObjEntity = KingGridWebApi.GetCaller();
					if (retObjEntity.code == "200")
					{
						var param = new KGParamModel<string> { value = retObjEntity.data.ToString() };

						retObjEntity = KingGridWebApi.KGWriteLicensed(param.value, BuildAuthInfo);
						#region 写锁成功
						if (retObjEntity.code == "200")
						{
							retObjEntity = KingGridWebApi.KGGetKeyInfo(param.value);
							// If KGGetKeyInfo returns "200" with result false, retObjEntity still
							// holds that "200", so seals are added with no delete; a non-"200"
							// reply skips adding.
							if (retObjEntity.code == "200" && ((KGKeyInfoModel)(retObjEntity.data)).result)
							{
								//清产品
								retObjEntity = KingGridWebApi.KGDelOrdinarySeal(param.value, certModel.DeviceSN);
							}
							//加产品
							if (retObjEntity.code == "200")
							{
								string sealName1 = "";
								if (!string.IsNullOrEmpty(labSeal101.Text))//法定代表人公章或个人名章
								{
									sealName1 += labSeal101.Text + "|";
								}
								if (!string.IsNullOrEmpty(labSeal102.Text))//法定代表人印鉴
								{
									sealName1 += labSeal102.Text + "|";
								}
								if (!string.IsNullOrEmpty(labSeal103.Text))//法定代表人签名
								{
									sealName1 += labSeal103.Text + "|";
								}
								sealName1 = sealName1.Trim('|');
								retObjEntity = KingGridWebApi.KGAddOrdinarySeal(param.value, sealName1, certModel.SubjectCN);

								#region 业务流程数据
								if (retObjEntity.code == "200")
								{
									YwEntity ywModel = new YwEntity();
									ywModel.ywid = Guid.NewGuid().ToString().Replace("-", "");
									ywModel.xsXml = "";
									ywModel.orderId = orderEntity.orderid;
									ywModel.ywType = productXSEntity.type;
									ywModel.keyno = certModel.DeviceSN;
									ywModel.productId = productXSEntity.id;
									ywModel.ywlx = "01";
									ywModel.status = "1";

									KGYwEntity kg = new KGYwEntity();
									kg.keysn = certModel.DeviceSN;
									kg.status = "1";
									kg.clientname = certModel.SubjectCN;
									kg.sqcode = KingGridWebApi.UserCode;
									// The recorded month count is the number registered here,
									// which is 0 when the old registration already covers the
									// order.
									kg.num = months.ToString();
									ywModel.ywkg = kg;
									retObjEntity = YwApi.AddXsYw(ywModel, Program.configEntity.Access_Token);
									if (retObjEntity.code == "200")
									{
										orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
										orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
										retObjEntity = OrderApi.UpdaetOrderYbsl2(orderEntity, Program.configEntity.Access_Token);
									}
								}
								#endregion
							}
						}
						#endregion
					}
					#endregion
				}
				else
				{
					retObjEntity.msg = resVerifyRegistered.msg;
				}
			}
			else
			{
				retObjEntity.msg = "读取证书信息失败！";
			}
		}

		/// <summary>
		/// Builds a seal request and sends it, then records the business with the encoded reply. It
		/// writes the reply to the device and finally updates the record, with invoice data when
		/// due, and the order.
		/// </summary>
		private void ApplyXsSeal()
		{
			var retLunClient = GetSealModel();
			if (retLunClient.code == "200")
			{
				retObjEntity = SealApplyHelper.Apply(retLunClient.data);
				if (retObjEntity.code == "200")
				{
					#region 成功
					// Reply data is Base64 text of GBK-encoded XML; businessid and keysn are read
					// from its business element.
					string result = SyreRen.EncDec.Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
					var businessid = XmlHelper.GetXmlNodeText(result, "business/businessid");
					model.businessid = businessid;
					model.keysn = XmlHelper.GetXmlNodeText(result, "business/keysn");
					YwEntity ywModel = new YwEntity();
					ywModel.ywid = retLunClient.data.ywid;
					// The still-encoded reply is saved with the new record and is what Write sends
					// to the device.
					ywModel.xsXml = retObjEntity.data.ToString();
					ywModel.orderId = orderEntity.orderid;
					ywModel.ywType = productXSEntity.type;
					ywModel.keyno = model.keysn;
					ywModel.productId = productXSEntity.id;
					ywModel.ywlx = "01";
					retObjEntity = YwApi.AddXsYw(ywModel, Program.configEntity.Access_Token);
					if (retObjEntity.code == "200")
					{
						#region 成功
						retObjEntity = SealApplyHelper.Write(ywModel.xsXml);
						// Cleared after the write, so the update below sends an empty xsXml.
						ywModel.xsXml = "";
						if (retObjEntity.code == "200")
						{
							ywModel.status = "1";
							XsApplyName = "Apply";

							#region 发票的业务参数
							// Invoice data is added only when the order asks for one and the
							// receivable amount parses above zero.
							if (orderEntity.needfp == "1" && decimal.Parse(retLunClient.data.receivables) > 0)
							{
								YwFpEntity fpYwModel = new YwFpEntity();
								fpYwModel.businessid = businessid;
								fpYwModel.orderid = orderEntity.orderid;
								fpYwModel.ywId = ywModel.ywid;
								fpYwModel.itemId = orderEntity.itemid;
								fpYwModel.productPackageId = orderEntity.packageid;
								fpYwModel.productPackagePriceId = productXSEntity.id;
								fpYwModel.gmfNssbh = orderEntity.gmfNssbh;
								fpYwModel.gmfMc = orderEntity.gmfMc;
								fpYwModel.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
								fpYwModel.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
								fpYwModel.gmfDzyx = orderEntity.gmfDzyx;
								fpYwModel.fpstate = "0";
								fpYwModel.ywstate = "4";
								fpYwModel.needfp = orderEntity.needfp;
								fpYwModel.fpType = "01";
								fpYwModel.jshj = retLunClient.data.receivables;
								//申请开票
								fpYwModel.fpqqlsh = "XS" + ywModel.ywid;
								fpYwModel.result = businessid;
								// Passed by ref, so the helper may replace or fill the invoice
								// model before it is attached to the record.
								SealApplyHelper.InvoiceFp(ref fpYwModel);
								//业务流程数据
								ywModel.fpinfo = fpYwModel;
							}
							#endregion
							retObjEntity = YwApi.UpdaetYw(ywModel, Program.configEntity.Access_Token);

							if (retObjEntity.code == "200")
							{
								#region 更新订单
								// This path sets ybsl to "1" instead of adding to it, unlike the
								// KG and SytaVan paths.
								orderEntity.ybsl = "1";
								orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
								retObjEntity = OrderApi.UpdaetOrderYbsl2(orderEntity, Program.configEntity.Access_Token);
								#endregion
							}

						}
						else
						{
							// On a failed write, the status change stays on the local record, and
							// retObjEntity keeps the Write result for the caller.
							XsApplyName = "BuBan";
							ywModel.status = "8";
						}
						#endregion
					}
					#endregion

				}
			}
			else
			{
				// Copies the build failure, so the caller reports it through retObjEntity.
				retObjEntity.code = retLunClient.code;
				retObjEntity.msg = retLunClient.msg;
				return;
			}
		}

		/// <summary>
		/// 子印章申请的模型
		/// </summary>
		/// <returns></returns>
		private RetEntity<XsSealEntity> GetSealModel()
		{
			RetEntity<XsSealEntity> ret = new RetEntity<XsSealEntity>();
			try
			{

				// Replaces the shared model on each call; ApplyXsSeal later updates it from the
				// reply.
				model = new XsSealEntity();

				#region 套餐支持的发票列表
				var resPackFp = new RetEntity<IList<PackageFpEntity>>();
				// The package's first invoice price entry of type "02" supplies the receivable
				// amount.
				resPackFp = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
				#endregion

				if (resPackFp.code == "200" && resPackFp.data != null && resPackFp.data.Count > 0)
				{
					model.ywid = Guid.NewGuid().ToString().Replace("-", "");
					model.ywlx = "3401";//印章新办编码
					model.needfp = orderEntity.needfp;
					model.email = orderEntity.jbrEmail;
					model.remark = "在线接口新办";
					model.paytype = "43";
					// Text after the first "-" of the product name, so "A-B-C" gives "B".
					model.projectname = productXSEntity.name.Split('-')[1];
					model.customername = orderEntity.cusname.Trim();
					model.ownedEnterprises = "1";
					model.receivables = resPackFp.data[0].money;
					model.paperNum1 = orderEntity.cuszjhm;
					// Second character of custype, so "01" gives "1".
					model.customerType = orderEntity.custype.Substring(1, 1);
					model.contactor = orderEntity.jbrName;
					model.contactorNum = orderEntity.jbrTelphone;
					// Same "_" split as in ApplyCert: the personnel type takes the part after "_",
					// and the paper type takes the part before it.
					model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];
					model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
					model.validtime = ((int.Parse(orderEntity.year) * 12) + int.Parse(orderEntity.freemonth)).ToString();
					string sealName1 = "";
					if (!string.IsNullOrEmpty(labSeal101.Text))//法定代表人公章或个人名章
					{
						sealName1 += labSeal101.Text + "|";
					}
					if (!string.IsNullOrEmpty(labSeal102.Text))//法定代表人印鉴
					{
						sealName1 += labSeal102.Text + "|";
					}
					if (!string.IsNullOrEmpty(labSeal103.Text))//法定代表人签名
					{
						sealName1 += labSeal103.Text + "|";
					}
					model.sealdata = sealName1.Trim('|');
					model.intime = DateTime.Now;
					ret.code = "200";
					ret.data = model;
				}
				else
				{
					ret.msg = "获取价格失败！";
				}

			}
			catch (Exception ex)
			{
				// An exception leaves code unset and only prefixes the message.
				ret.msg = "获取签章数据：" + ex.Message;
			}
			return ret;
		}

		#endregion

		#region 材料办理

		/// <summary>
		/// Entry point for the page: qr "1" starts issuing, and any other value returns the order
		/// and needs bz as the reason.
		/// </summary>
		public void BanLi(string qr, string bz)
		{
			if (qr == "1")
			{
				// With a certificate product, the seal flow runs inside ApplyCert after the
				// install; without one, the seal flow runs alone below.
				if (productCFCAEntity != null)
				{
					IsBgCert = true;
					ApplyCert();
				}
				else
				{
					#region 新办
					BackWorkHelper.Run(() =>
					{
						if (productXSEntity.type == "02")
						{
							ApplyXsSeal();
						}
						else if (productXSEntity.type == "05")
						{
							ApplyKGSeal();
							if (Program.configEntity.lisCsp.Contains("HSIC SKF CSP For HD Provider"))
							{
								SKFHelper.RepaireLicensed("SKF_APP.dll");
							}
							else if (Program.configEntity.lisCsp.Contains("30686"))
							{
								SKFHelper.RepaireLicensed(@"C:\Program Files (x86)\HTDriver\30686\GEA.dll");
							}
							else if (Program.configEntity.lisCsp.Contains("GM3000"))
							{
								SKFHelper.RepaireLicensed("mtoken_gm3000.dll");
							}
						}
						else if (productXSEntity.type == "22")
						{
							ApplySytaVanSeal();
						}
					}, () =>
					{
						// Only retObjEntity is checked; each seal flow fills it, and
						// ApplySytaVanSeal and ApplyKGSeal reset it first.
						if (retObjEntity.code != "200")
						{
							FormHelper.ShowWarning("新办失败：" + retObjEntity.msg, "新办");
							this.Close();
						}
						else
						{
							webBrowser1.Document.InvokeScript("showSuccess");
						}
					}, (ex) =>
					{
						FormHelper.ShowWarning(ex.Message, "新办");
						this.Close();
					});
					#endregion
				}
			}
			else
			{
				if (string.IsNullOrEmpty(bz))
				{
					// An empty reason only warns and keeps the form open so it can be filled in.
					FormHelper.ShowWarning("请填写错误说明", "退回");
				}
				else
				{
					Tui(bz);
				}
			}
		}

		private void Tui(string bz)
		{
			// A new entity carries just the id, status "4" and the reason, so only these are sent.
			OrderEntity entity = new OrderEntity();
			entity.orderid = orderEntity.orderid;
			entity.status = "4";
			entity.bz = bz;
			BackWorkHelper.Run(() =>
			{
				retObjEntity = OrderApi.UpdateOrder(entity, Program.configEntity.Access_Token);
			}, () =>
			{
				// The form closes on both outcomes.
				if (retObjEntity.code == "200")
				{
					FormHelper.ShowSuccess("退回成功-退回");
					this.Close();
				}
				else
				{
					FormHelper.ShowWarning(retObjEntity.msg, "退回");
					this.Close();
				}
			}, (ex) =>
			{
				FormHelper.ShowWarning(ex.Message, "退回");
				this.Close();
			});
		}
		#endregion

		/// <summary>
		/// Opens a link from the page in the system's default browser rather than the embedded one.
		/// </summary>
		public void OpenUrl(string url)
		{
			BrowserHelper.OpenDefaultBrowserUrl(url);
		}

		private void BgForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Every close sets OK, so a caller using ShowDialog sees OK whether or not issuing
			// succeeded.
			this.DialogResult = DialogResult.OK;
		}
	}
}
