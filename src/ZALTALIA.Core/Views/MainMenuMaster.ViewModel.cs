/*
 * Builds the side menu's list of pages from settings, once, when the view model is constructed.
 * The constructor reads a comma-separated string of numeric page codes from
 * Settings.AppPagesToShow and converts every code before adding anything. It may also record the
 * first listed code in Settings.PageNavigation. It then tests the codes in a fixed sequence,
 * adding a MainMenuMenuItem with a consecutive Id, title, target page type and icon for each
 * match. HidePaymentAdvice, EnableExpenseLogs and AreaManager narrow the result. When no codes
 * come out of the split, or the parsing throws, a default list with every page in the same order
 * is built instead, still subject to HidePaymentAdvice and AreaManager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using System;

using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    public partial class MainMenuMaster : ContentPage
    {

        /// <summary>
        /// View model nested inside the page class, so only MainMenuMaster can create it. All of
        /// its work happens in the constructor, which fills MenuItems for binding. It implements
        /// INotifyPropertyChanged through the event and helper at the end of the class.
        /// </summary>
        class MainMenuMasterViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Entries keep the order they were added in, and each Id equals the entry's position
            /// (0, 1, 2, ...). Being an ObservableCollection, later Add or Remove calls notify
            /// bound views. Assigning a new collection raises no change event, because the setter
            /// is auto-implemented and does not call OnPropertyChanged.
            /// </summary>
            public ObservableCollection<MainMenuMenuItem> MenuItems { get; set; }

            /// <summary>
            /// Fills MenuItems in one pass with three possible outcomes. Listed codes choose the
            /// entries; otherwise the else branch adds the default set; if anything in the try
            /// block throws, the catch block adds that same default set.
            /// </summary>
            public MainMenuMasterViewModel()
            {
                try
                {
                    // Tells the crash reporter, resolved through DependencyService, which
                    // constructor is running. It has its own empty catch, so any failure here,
                    // such as no platform implementation being registered, cannot stop the menu
                    // from being built.
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("MainMenuMasterViewModel, MainMenuMasterViewModel");
                }
                catch
                {
                }
                try
                {
                    // Codes arrive as one string such as "1,2,5". Split keeps empty pieces, so an
                    // empty setting or a trailing comma yields a "" element. That element fails to
                    // convert below and sends control to the catch block.
                    var splitValues = Settings.AppPagesToShow.Split(',');

                    // Parsed codes. Later steps only ask whether a code is present, so duplicates
                    // and the order of codes in the setting have no effect on the menu.
                    var Items = new List<int>();

                    // Next Id to hand out. It is incremented after each Add, which keeps Ids
                    // consecutive from 0 in menu order.
                    var Count = 0;

                    // Created after the split and before any parsing, so a bad code leaves this
                    // collection empty when control reaches the catch block.
                    MenuItems = new ObservableCollection<MainMenuMenuItem>();

                    // A non-empty split takes the filtered path below. The else branch adds the
                    // default entries instead.
                    if (splitValues.Count() != 0)
                    {
                        // Every piece is converted before any entry is added. One unparsable code,
                        // as in "1,x", therefore abandons the filtered menu completely and the
                        // catch block builds the defaults.
                        foreach (string item in splitValues)
                        {
                            // Records the first listed code as the landing page, but only while
                            // PageNavigation is still 0; a value set before construction is left
                            // alone. With "0,3,5" the first pass writes 0, so 3 is taken on the
                            // next pass. This write happens during parsing, and it is not undone
                            // if a later code fails.
                            if (Settings.PageNavigation == 0) { Settings.PageNavigation = Convert.ToInt32(item); }

                            // Convert.ToInt32 accepts leading and trailing spaces, so "1, 2"
                            // parses. Non-numeric or out-of-range text throws.
                            Items.Add(Convert.ToInt32(item));
                        }

                        // From here each code is tested in a fixed sequence, and that sequence
                        // alone sets the menu order. For example, "5,1" still gives Schedule (Id
                        // 0) then Occurrences (Id 1).
                        if (Items.Contains(1))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Schedule",
                                TargetType = typeof(Schedule),
                                Icon = "md-access-time"
                            });

                            Count++;
                        }

                        // History's Id depends on which earlier codes matched: it is 1 for "1,2"
                        // and 0 for "2".
                        if (Items.Contains(2))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "History",
                                TargetType = typeof(History),
                                Icon = "md-history"
                            });

                            Count++;
                        }

                        if (Items.Contains(3))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Absences",
                                TargetType = typeof(BookLeave),
                                Icon = "md-update"
                            });

                            Count++;
                        }

                        // Code 4 is also dropped whenever HidePaymentAdvice is set. Every entry
                        // after it then receives an Id one lower.
                        if (Items.Contains(4) && !Settings.HidePaymentAdvice)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Payment Advice",
                                TargetType = typeof(PaymentAdvice),
                                Icon = "md-attach-money"
                            });

                            Count++;
                        }

                        // Code 17 is tested here, between 4 and 5, so Expenses sits after Payment
                        // Advice in the menu. It also needs EnableExpenseLogs, a check the default
                        // lists below do not make.
                        if (Items.Contains(17) && Settings.EnableExpenseLogs)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Expenses",
                                TargetType = typeof(Expenses),
                                Icon = "md-receipt"
                            });

                            Count++;
                        }

                        // Each remaining code follows the same pattern: if the code is present,
                        // add the entry with the current Count, then advance Count.
                        if (Items.Contains(5))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Occurrences",
                                TargetType = typeof(OccurrencesForms),
                                Icon = "md-assignment"
                            });

                            Count++;
                        }

                        if (Items.Contains(6))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Location",
                                TargetType = typeof(Locations),
                                Icon = "md-map"
                            });

                            Count++;
                        }

                        if (Items.Contains(7))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "User Details",
                                TargetType = typeof(ApplicationPage),
                                Icon = "md-folder-shared"
                            });

                            Count++;
                        }

                        if (Items.Contains(8))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Documentation",
                                TargetType = typeof(Documentation),
                                Icon = "md-insert-drive-file"
                            });

                            Count++;
                        }

                        // Codes 9 to 14 each also require AreaManager; for other users, listing
                        // them adds nothing. Example: "2,4,9,16" with AreaManager false and
                        // HidePaymentAdvice false gives History 0, Payment Advice 1 and Help 2.
                        if (Items.Contains(9) && Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Form Definitions",
                                TargetType = typeof(FormDefinitions),
                                Icon = "md-assignment-late"
                            });

                            Count++;
                        }

                        if (Items.Contains(10) && Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Manage Tasking",
                                TargetType = typeof(ManageTasking),
                                Icon = "md-done-all"
                            });

                            Count++;
                        }

                        if (Items.Contains(11) && Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Anomalous Shifts",
                                TargetType = typeof(AnomalousShifts),
                                Icon = "md-help-outline"
                            });

                            Count++;
                        }

                        if (Items.Contains(12) && Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "HR",
                                TargetType = typeof(HR),
                                Icon = "md-person"
                            });

                            Count++;
                        }

                        if (Items.Contains(13) && Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Management",
                                TargetType = typeof(ManageStaff),
                                Icon = "md-perm-contact-calendar"
                            });

                            Count++;
                        }

                        if (Items.Contains(14) && Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Overview",
                                TargetType = typeof(Overview),
                                Icon = "md-list"
                            });

                            Count++;
                        }

                        if (Items.Contains(15) && Settings.AreaManager)
                        {
                            var isTablet = DeviceInfo.Idiom == DeviceIdiom.Tablet;
                        }
                        // Help is tested last, so Count is not advanced after it.
                        if (Items.Contains(16))
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Help",
                                TargetType = typeof(HelpPDF),
                                Icon = "md-help"
                            });
                        }
                    }
                    else
                    {
                        // Default menu: every page in the same order as the filtered path, with
                        // HidePaymentAdvice and AreaManager still applied. Schedule, History and
                        // Absences always take Ids 0, 1 and 2.
                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Schedule",
                            TargetType = typeof(Schedule),
                            Icon = "md-access-time"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "History",
                            TargetType = typeof(History),
                            Icon = "md-history"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Absences",
                            TargetType = typeof(BookLeave),
                            Icon = "md-update"
                        });

                        Count++;

                        // Payment Advice keeps its flag here. When it is hidden, later Ids shift
                        // down by one: Expenses is 4 when the item is shown and 3 when it is
                        // hidden.
                        if (!Settings.HidePaymentAdvice)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Payment Advice",
                                TargetType = typeof(PaymentAdvice),
                                Icon = "md-attach-money"
                            });

                            Count++;
                        }

                        // Added without checking EnableExpenseLogs, unlike code 17 in the filtered
                        // path.
                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Expenses",
                            TargetType = typeof(Expenses),
                            Icon = "md-receipt"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Occurrences",
                            TargetType = typeof(OccurrencesForms),
                            Icon = "md-assignment"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Location",
                            TargetType = typeof(Locations),
                            Icon = "md-map"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "User Details",
                            TargetType = typeof(ApplicationPage),
                            Icon = "md-folder-shared"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Documentation",
                            TargetType = typeof(Documentation),
                            Icon = "md-insert-drive-file"
                        });

                        Count++;

                        // Area managers get six extra pages. With Payment Advice shown they take
                        // Ids 9 to 14 and Help gets 15; with it hidden they take 8 to 13 and Help
                        // gets 14.
                        if (Settings.AreaManager)
                        {
                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Form Definitions",
                                TargetType = typeof(FormDefinitions),
                                Icon = "md-assignment-late"
                            });

                            Count++;

                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Manage Tasking",
                                TargetType = typeof(ManageTasking),
                                Icon = "md-done-all"
                            });

                            Count++;

                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Anomalous Shifts",
                                TargetType = typeof(AnomalousShifts),
                                Icon = "md-help-outline"
                            });

                            Count++;

                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "HR",
                                TargetType = typeof(HR),
                                Icon = "md-person"
                            });

                            Count++;

                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Management",
                                TargetType = typeof(ManageStaff),
                                Icon = "md-perm-contact-calendar"
                            });

                            Count++;

                            MenuItems.Add(new MainMenuMenuItem
                            {
                                Id = Count,
                                Title = "Overview",
                                TargetType = typeof(Overview),
                                Icon = "md-list"
                            });

                            Count++;

                            var isTablet = DeviceInfo.Idiom == DeviceIdiom.Tablet;
                        }

                        // Help also ends the default list. Without the manager pages its Id is 9,
                        // or 8 if Payment Advice is hidden.
                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Help",
                            TargetType = typeof(HelpPDF),
                            Icon = "md-help"
                        });


                    }
                }
                catch (Exception)
                {

                    // Fallback for any exception thrown in the try block, such as a code that
                    // fails to convert. Count restarts at 0 in a new local, and the entries built
                    // here match the else branch one for one.
                    var Count = 0;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Schedule",
                        TargetType = typeof(Schedule),
                        Icon = "md-access-time"
                    });

                    Count++;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "History",
                        TargetType = typeof(History),
                        Icon = "md-history"
                    });

                    Count++;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Absences",
                        TargetType = typeof(BookLeave),
                        Icon = "md-update"
                    });

                    Count++;

                    // Same rule as the default list: hiding Payment Advice shifts every later Id
                    // down by one.
                    if (!Settings.HidePaymentAdvice)
                    {
                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Payment Advice",
                            TargetType = typeof(PaymentAdvice),
                            Icon = "md-attach-money"
                        });

                        Count++;
                    }

                    // No EnableExpenseLogs check on this path either.
                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Expenses",
                        TargetType = typeof(Expenses),
                        Icon = "md-receipt"
                    });

                    Count++;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Occurrences",
                        TargetType = typeof(OccurrencesForms),
                        Icon = "md-assignment"
                    });

                    Count++;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Location",
                        TargetType = typeof(Locations),
                        Icon = "md-map"
                    });

                    Count++;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "User Details",
                        TargetType = typeof(ApplicationPage),
                        Icon = "md-folder-shared"
                    });

                    Count++;

                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Documentation",
                        TargetType = typeof(Documentation),
                        Icon = "md-insert-drive-file"
                    });

                    Count++;

                    // The management pages again need AreaManager. They take the six Ids after
                    // Documentation, exactly as in the else branch.
                    if (Settings.AreaManager)
                    {
                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Form Definitions",
                            TargetType = typeof(FormDefinitions),
                            Icon = "md-assignment-late"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Manage Tasking",
                            TargetType = typeof(ManageTasking),
                            Icon = "md-done-all"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Anomalous Shifts",
                            TargetType = typeof(AnomalousShifts),
                            Icon = "md-help-outline"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "HR",
                            TargetType = typeof(HR),
                            Icon = "md-person"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Management",
                            TargetType = typeof(ManageStaff),
                            Icon = "md-perm-contact-calendar"
                        });

                        Count++;

                        MenuItems.Add(new MainMenuMenuItem
                        {
                            Id = Count,
                            Title = "Overview",
                            TargetType = typeof(Overview),
                            Icon = "md-list"
                        });

                        Count++;

                        var isTablet = DeviceInfo.Idiom == DeviceIdiom.Tablet;
                    }

                    // Help is the last entry on this path too, and its Id equals the number of
                    // entries before it.
                    MenuItems.Add(new MainMenuMenuItem
                    {
                        Id = Count,
                        Title = "Help",
                        TargetType = typeof(HelpPDF),
                        Icon = "md-help"
                    });


                }
            }

            #region INotifyPropertyChanged implementation

            /// <summary>
            /// Raised with a property's name so that bound views can re-read that property.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills propertyName with the calling member's name, so a property
            /// setter can call OnPropertyChanged() with no argument.
            /// </summary>
            void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // With no subscribers the event field is null, and invoking it would throw, so the
                // method returns early.
                if (PropertyChanged == null)
                    return;

                // Passes this object as the sender. An empty propertyName is read by bindings as a
                // change to all properties.
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }
    }
}
