/*
 * Builds a conversion dialog in code with three path boxes, three format radio buttons, two option
 * check boxes and a Convert button. Clicking Convert fills in a default output path if none is
 * given. It then hands the box texts and options to the CVX, DCM or CDF converter picked by the
 * radio buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CalConv
{
    /// <summary>
    /// The dialog shown when CalConv starts without arguments. It passes no log file, so the
    /// converters show their messages in message boxes and log beside the output file.
    /// </summary>
    public class Form1 : Form
    {
        private TextBox textBoxInput;
        private TextBox textBoxOutput;
        /// <summary>
        /// Its text goes to the CVX and DCM converters; the CDF branch never reads it.
        /// </summary>
        private TextBox textBoxAsap;
        private RadioButton radioCvx;
        private RadioButton radioDcm;
        private RadioButton radioCdf;
        private CheckBox checkHexValues;
        /// <summary>
        /// Read only in the DCM branch, where it sets Version2_1; CVX and CDF conversions ignore
        /// it.
        /// </summary>
        private CheckBox checkCvx21;
        private Button buttonConvert;

        public Form1()
        {
            Text = "CalConv";
            ClientSize = new Size(520, 200);

            // AddTextBox adds each box and its label to Controls itself, so these three are not in
            // the AddRange below; the rows are 30 pixels apart.
            textBoxInput = AddTextBox("Input file:", "textBoxInput", 12);
            textBoxOutput = AddTextBox("Output file:", "textBoxOutput", 42);
            textBoxAsap = AddTextBox("ASAP2 file:", "textBoxAsap", 72);

            // All three radio buttons share the form as container, so checking one clears the
            // others; CVX starts checked.
            radioCvx = new RadioButton { Name = "radioCvx", Text = "CVX", Location = new Point(12, 106), Size = new Size(90, 24), Checked = true };
            radioDcm = new RadioButton { Name = "radioDcm", Text = "DCM", Location = new Point(112, 106), Size = new Size(90, 24) };
            radioCdf = new RadioButton { Name = "radioCdf", Text = "CDF", Location = new Point(212, 106), Size = new Size(90, 24) };
            checkHexValues = new CheckBox { Name = "checkHexValues", Text = "Hex values", Location = new Point(12, 136), Size = new Size(100, 24) };
            checkCvx21 = new CheckBox { Name = "checkCvx21", Text = "CVX 2.1", Location = new Point(112, 136), Size = new Size(100, 24) };
            buttonConvert = new Button { Name = "buttonConvert", Text = "Convert", Location = new Point(420, 160), Size = new Size(88, 28) };
            buttonConvert.Click += new EventHandler(buttonConvert_Click);

            Controls.AddRange(new Control[] { radioCvx, radioDcm, radioCdf, checkHexValues, checkCvx21, buttonConvert });
        }

        private TextBox AddTextBox(string label, string name, int top)
        {
            TextBox box = new TextBox { Name = name, Location = new Point(100, top), Size = new Size(408, 23) };
            Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), AutoSize = true });
            Controls.Add(box);
            return box;
        }

        private void buttonConvert_Click(object sender, EventArgs e)
        {
            // As on the command line, the default output name appends ".csv" to the input name.
            if (textBoxOutput.Text == "")
            {
                // The default is written back into the box, so input in.dcm leaves in.dcm.csv
                // showing. A later click keeps that name even after the input changes, and an
                // empty input box gives just .csv.
                textBoxOutput.Text = textBoxInput.Text + ".csv";
            }

            // The CVX and CDF converters are created and not kept, so their whole conversion must
            // happen inside the constructor call.
            if (radioCvx.Checked)
            {
                new Conv_csv.CsvConverter(textBoxInput.Text, textBoxOutput.Text, textBoxAsap.Text, "", checkHexValues.Checked);
            }
            else if (radioDcm.Checked)
            {
                Conv_dcm convert = new Conv_dcm();
                convert.Version2_1 = checkCvx21.Checked;
                convert.Conv_dcmRun(textBoxInput.Text, textBoxOutput.Text, textBoxAsap.Text, "", "dialog", checkHexValues.Checked);
            }
            else
            {
                new Conv_cdf.ConvCdf(textBoxInput.Text, textBoxOutput.Text, "", checkHexValues.Checked);
            }
        }
    }
}
