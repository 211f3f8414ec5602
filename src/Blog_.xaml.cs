/*
 * Loads the page's XAML, then sets WV's Source from ReadUrl on a new Blog.
 */
using static jalsaVio.BusinessObjects.BO;

namespace jalsaVio;

public partial class Blog_ : ContentPage
{
	public Blog_()
	{
		InitializeComponent();
		this.WV.Source = new BusinessObjects.BO.Blog().ReadUrl();
    }
}
