/*
 * Shows the challenges of one month. The view builds its view model from the given challenge
 * infos, month and year, and binds to it. The view model exposes the challenges and a fixed
 * heading made from the month name and the year.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Challenges;
using EvriNia.Helper;
using alroVel.Challenge;

namespace EvriNia.Challenges
{    
    public partial class MonthlyChallengesView : UserControl
    {
        public MonthlyChallengesView(dravivioChallengeInfo[] challenges, int month, int year)
        {
            // DataContext is assigned before InitializeComponent, so the bindings resolve against
            // the view model as soon as they are created.
            DataContext = new MonthlyChallengesViewModel(challenges, month, year);
            InitializeComponent();
        }
    }

    public class MonthlyChallengesViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private string date;
        public string Date 
        {
            get
            {
                return date;
            }
        }

        private dravivioChallengeInfo[] challenges = new dravivioChallengeInfo[] { };
        public IEnumerable<dravivioChallengeInfo> Challenges
        {
            get
            {
                return challenges;
            }            
        }

        public MonthlyChallengesViewModel(dravivioChallengeInfo[] challenges, int month, int year)
        {
            // The empty default is replaced by the argument as given.
            this.challenges = challenges;

            string mon = DateHelper.GetMonthName(month);
            // Formed once from DateHelper's month name, a space and the year. The value never
            // changes, so Date raises no change notification.
            date = string.Format("{0} {1}", mon, year);
        }
        
    }
}
