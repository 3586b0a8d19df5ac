/*
 * Fills a combo box with each ProductNumber list and checks its item count, the first entry's
 * shown text and its code.
 */
namespace SwingLibrary.Tests
{
	using System;
	using System.Windows.Forms;
	using Xunit;

	public class ProductNumberTests
	{
		[Fact]
		public void ListsShowNamesAndGiveCodes()
		{
			Action<ComboBox>[] fill = { ProductNumber.GetModelList, ProductNumber.GetCountryList,
				ProductNumber.GetYearList, ProductNumber.GetCustomerList };
			string[,] first = { { "U2(NL-RM2000)", "U2" }, { "KOREA", "KC" }, { "2014", "A" }, { "일반용", "0" } };
			int[] counts = { 6, 6, 5, 4 };

			using (Form form = new Form())
			{
				for (int i = 0; i < fill.Length; i++)
				{
					ComboBox box = new ComboBox();
					// Joining the form first gives the box a BindingContext; without one
					// SelectedValue stays null.
					form.Controls.Add(box);
					fill[i](box);
					Assert.Equal(counts[i], box.Items.Count);
					Assert.Equal(first[i, 0], box.Text);
					Assert.Equal(first[i, 1], box.SelectedValue);
				}
			}
		}
	}
}
