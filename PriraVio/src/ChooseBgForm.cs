/*
 * A plain 800 by 450 form whose constructor only builds the designer layout.
 */
using MitaVo;
using System;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
    public partial class ChooseBgForm : Form
    {
        public ChooseBgForm(StepEntity _stepEntity, Boolean _hsFlag, CertificateModel _certificateModel)
        {
            InitializeComponent();
        }
    }
}
