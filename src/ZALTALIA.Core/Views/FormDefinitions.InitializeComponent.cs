/*
 * Builds this page's layout in code. A forms search bar and list fill the page. A framed question
 * panel, added later with the same full-page bounds, overlays them. Colors track theme resources.
 */
using System;
using Xamarin.Forms;
using Plugin.Settings;
using ZALTALIA.Core;

using Newtonsoft.Json.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Iconize;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZALTALIA.Core {
    public partial class FormDefinitions : ContentPage
    {
        private SearchBar SearchForms;
        private ListView FormsList;
        /// <summary>
        /// Starts hidden, and is added after the forms layout so it draws on top once made visible.
        /// </summary>
        private Frame QuestionView;
        private SearchBar SearchQuestions;
        private IconButton QuestionCancel;
        private ListView QuestionsList;

        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "Primary");
            Title = "Form Definitions";

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(rootLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(rootLayout, AbsoluteLayoutFlags.All);

            var formsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            AbsoluteLayout.SetLayoutBounds(formsLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(formsLayout, AbsoluteLayoutFlags.All);

            SearchForms = new SearchBar
            {
                Placeholder = "Search for Form",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                TextColor = Color.Black,
                IsVisible = true
            };
            SearchForms.SetDynamicResource(SearchBar.PlaceholderColorProperty, "PrimaryDark");
            SearchForms.SetDynamicResource(BackgroundColorProperty, "Primary");
            SearchForms.SetDynamicResource(SearchBar.CancelButtonColorProperty, "PrimaryDark");
            formsLayout.Children.Add(SearchForms);

            FormsList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = true,
                IsVisible = true,
                IsPullToRefreshEnabled = true
            };
            FormsList.ItemSelected += OnFormSelected;
            FormsList.SetDynamicResource(ListView.SeparatorColorProperty, "Accent");
            FormsList.SetBinding(BindingContextProperty, "items");
            FormsList.SetDynamicResource(BackgroundColorProperty, "Primary");
            FormsList.Refreshing += FormsListRefreshing;
            FormsList.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);

            var formsHeader = new StackLayout
            {
                Padding = new Thickness(10, 5, 0, 5)
            };
            formsHeader.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            var formsHeaderLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = "Forms: ",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(formsHeaderLabel, 0);
            formsHeaderLabel.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            formsHeaderLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            formsHeader.Children.Add(formsHeaderLabel);
            FormsList.Header = formsHeader;
            FormsList.ItemTemplate = CreateQuestionTemplate();
            formsLayout.Children.Add(FormsList);
            rootLayout.Children.Add(formsLayout);

            QuestionView = new Frame
            {
                IsVisible = false,
                Padding = new Thickness(2, 5, 2, 5),
                HasShadow = true,
                Margin = new Thickness(10),
                CornerRadius = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            QuestionView.SetDynamicResource(Frame.OutlineColorProperty, "PrimaryDark");
            QuestionView.SetDynamicResource(Frame.BorderColorProperty, "PrimaryDark");
            QuestionView.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            AbsoluteLayout.SetLayoutBounds(QuestionView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(QuestionView, AbsoluteLayoutFlags.All);

            var questionLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            var questionTitle = new Label
            {
                Text = "Occurrence Photos",
                BindingContext = "MyItems",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };
            questionTitle.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            questionTitle.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            questionLayout.Children.Add(questionTitle);

            var questionBody = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5)
            };

            var questionGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            questionGrid.SetDynamicResource(BackgroundColorProperty, "Primary");

            SearchQuestions = new SearchBar
            {
                Placeholder = "Search for Question",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                TextColor = Color.Black
            };
            SearchQuestions.SetDynamicResource(SearchBar.PlaceholderColorProperty, "PrimaryDark");
            SearchQuestions.SetDynamicResource(BackgroundColorProperty, "Primary");
            SearchQuestions.SetDynamicResource(SearchBar.CancelButtonColorProperty, "PrimaryDark");
            Grid.SetColumn(SearchQuestions, 0);
            Grid.SetRow(SearchQuestions, 0);
            questionGrid.Children.Add(SearchQuestions);

            QuestionCancel = new IconButton
            {
                Text = "md-cancel",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 25,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 30,
                WidthRequest = 30,
                BorderWidth = 0
            };
            QuestionCancel.SetDynamicResource(Button.TextColorProperty, "PrimaryDark");
            QuestionCancel.Clicked += QuestionCancel_Clicked;
            QuestionCancel.SetDynamicResource(BackgroundColorProperty, "Primary");
            Grid.SetRow(QuestionCancel, 0);
            Grid.SetColumn(QuestionCancel, 1);
            questionGrid.Children.Add(QuestionCancel);

            QuestionsList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            QuestionsList.ItemSelected += OnQuestionSelected;
            QuestionsList.SetDynamicResource(ListView.SeparatorColorProperty, "Accent");
            QuestionsList.SetBinding(BindingContextProperty, "items");
            QuestionsList.SetDynamicResource(BackgroundColorProperty, "Primary");
            QuestionsList.Refreshing += QuestionsListRefreshing;
            Grid.SetColumn(QuestionsList, 0);
            Grid.SetRow(QuestionsList, 1);
            Grid.SetColumnSpan(QuestionsList, 2);
            QuestionsList.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);

            var questionsHeader = new StackLayout
            {
                Padding = new Thickness(10, 5, 0, 5)
            };
            questionsHeader.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            var questionsHeaderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var questionHeaderLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = "Question: ",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(questionHeaderLabel, 0);
            Grid.SetColumnSpan(questionHeaderLabel, 2);
            questionHeaderLabel.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            questionHeaderLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            questionsHeaderGrid.Children.Add(questionHeaderLabel);

            var requiredHeaderLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = "Required: ",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(requiredHeaderLabel, 2);
            Grid.SetColumnSpan(requiredHeaderLabel, 2);
            requiredHeaderLabel.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");
            requiredHeaderLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
            questionsHeaderGrid.Children.Add(requiredHeaderLabel);

            questionsHeader.Children.Add(questionsHeaderGrid);
            QuestionsList.Header = questionsHeader;
            QuestionsList.ItemTemplate = CreateFormItemTemplate();
            questionGrid.Children.Add(QuestionsList);

            questionBody.Children.Add(questionGrid);
            questionLayout.Children.Add(questionBody);
            QuestionView.Content = questionLayout;
            rootLayout.Children.Add(QuestionView);

            Content = rootLayout;
        }
    }
}
