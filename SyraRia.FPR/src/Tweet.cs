/*
 * Holds one feed entry's raw fields and formats them for display. ApproximateTime rearranges the
 * space-separated CreatedAt text, and ToString joins the user name, the first 15 characters of the
 * text and that time into two lines.
 */
using System;

namespace SyraRia.FPR
{
    class Tweet
    {
        public string CreatedAt { get; set; }

        public string ThumbNail { get; set; }

        private string text;

        public string UserName { get; set; }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public string ApproximateTime
        {
            get
            {
                string formattedTime = string.Empty;

                try
                {
                    // A null CreatedAt throws here and the empty catch returns an empty string; an
                    // empty CreatedAt also yields an empty string.
                    if (this.CreatedAt.Length > 0)
                    {
                        // With tokens A B C D E F, the result is B C, F D; fewer than six tokens
                        // return CreatedAt unchanged.
                        string[] TimeArray = CreatedAt.Split(' ');
                        
                        // check the array length to avoid of array outofbound exception.
                        if (TimeArray.Length >= 6)
                            formattedTime = string.Format("{0} {1}, {2} {3}",
                                                      TimeArray[1],
                                                      TimeArray[2],
                                                      TimeArray[5],
                                                      TimeArray[3]);
                        else
                        {
                            formattedTime = this.CreatedAt;
                        }
                    }
                }
                catch (Exception)
                {
                }

                return formattedTime;
            }
        }

        public override string ToString()
        {
            // Texts longer than 15 characters are cut to 15, and the three dots are always added,
            // so a 10-character text is shown whole followed by dots. A null Text throws.
            return string.Format("{0} : {1}..." + Environment.NewLine + "[{2}]", UserName, Text.Length > 15 ? Text.Substring(0, 15) : Text, ApproximateTime);
        }
    }
}
