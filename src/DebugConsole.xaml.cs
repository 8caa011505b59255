/*
 * Keeps up to five tabbed text logs in a window that the tray shows, hides and clears. A caller
 * registers a tab title with AddTab to get a 1-based console id, then sends lines with AppendLine
 * from any thread. Each request takes the shared lock, builds its text, and queues the text-box
 * edit on the window's dispatcher, so edits run on the UI thread in the order queued. Before each
 * line, a trim step is queued that cuts the oldest text once a tab reaches 40,000 characters.
 */
using System;
using System.Collections;

using System.Windows;



namespace melriza
{
/// <summary>
/// Interaction logic for DebugConsole.xaml
/// </summary>
public partial class DebugConsole : Window
   {
   /// <summary>
   /// Registered tab titles in order; a title's position plus one is its console id, and the list
   /// count decides which tab AddTab reveals next.
   /// </summary>
   ArrayList consolelist = new ArrayList();
   /// <summary>
   /// Static, so every DebugConsole instance shares one lock; it only orders the queuing of
   /// dispatcher work, since the text edits themselves run later on the UI thread.
   /// </summary>
   static readonly object mylock = new object();
   public DebugConsole()
      {
      this.InitializeComponent();
      
      // Puts the window's right edge 155 pixels in from the primary screen's right edge; a
      // 1920-wide screen and a 400-wide window give Left = 1365.
      this.Left = System.Windows.SystemParameters.FullPrimaryScreenWidth - 155 - this.Width;
      this.Top = 5;

      }
      
   public void InitializeConsole(Tray tray)
      {
      // connect console to tray events
      tray.OnShowDebug += new System.EventHandler(ShowDebugConsole);
      tray.OnHideDebug += new System.EventHandler(HideDebugConsole);
      tray.OnClearDebug += new System.EventHandler(ClearConsole);
      this.Clear();
      }

   /// <summary>
   /// Returns the 1-based id for a title, reusing the existing id when the title is already
   /// registered: with "A" and "B" registered, AddTab("B") returns 2, while AddTab("C") adds an
   /// entry, shows tab 3 and returns 3. It sets tab properties directly, not through the
   /// dispatcher, so it must run on the window's thread.
   /// </summary>
   public int AddTab(string title)
      {
      int titlecnt = 1;

      foreach(string titletest in consolelist)
         {
         if(titletest.Equals(title) == true)
            return titlecnt;
         titlecnt++;
         }

      this.consolelist.Add(title);

      // A sixth or later title is still stored and its count returned, but no tab matches it, and
      // line appends ignore ids above 5.
      switch(consolelist.Count)
         {
         case 1:
            this.DebugConsoleTab1.Header = title;
            break;

         case 2:
            DebugConsoleTab2.Header = title;
            DebugConsoleTab2.Visibility = System.Windows.Visibility.Visible;
            break;

         case 3:
            DebugConsoleTab3.Header = title;
            DebugConsoleTab3.Visibility = System.Windows.Visibility.Visible;
            break;
            
         case 4:
            DebugConsoleTab4.Header = title;
            DebugConsoleTab4.Visibility = System.Windows.Visibility.Visible;
            break;
            
         case 5:
            DebugConsoleTab5.Header = title;
            DebugConsoleTab5.Visibility = System.Windows.Visibility.Visible;
            break;
         }

      return consolelist.Count;
      }

   /// <summary>
   /// Callable from worker threads because both steps only queue dispatcher work; the trim is
   /// queued first, so an oversized tab is cut before this line lands.
   /// </summary>
   public void AppendLine(int consoleid,string line)
      {
      ShrinkTextIfRequired(consoleid);
      UpdateConsole(consoleid,line);
      }

   private void UpdateConsole(int consoleid,string line)
      {
      lock(mylock)
         {
         // Time and tick count are read here on the calling thread, so they record when the line
         // was logged, not when the UI applied it.
         string data = DateTime.Now.ToLongTimeString() + "  (  " + DateTime.Now.Ticks.ToString() + "  )  :  " + line + "\r\n";

         Dispatcher.BeginInvoke(new Action
            (
            () =>
            {
            switch (consoleid)
               {

               case 1:
                  this.DebugConsoleTab1TextBox.Text += data;
                  break;

               case 2:
                  this.DebugConsoleTab2TextBox.Text += data;
                  break;

               case 3:
                  this.DebugConsoleTab3TextBox.Text += data;
                  break;

               case 4:
                  this.DebugConsoleTab4TextBox.Text += data;
                  break;

               case 5:
                  this.DebugConsoleTab5TextBox.Text += data;
                  break;
               }
            }
            )
            );

         }
      }

   private void ShrinkTextIfRequired(int consoleid)
      {
      lock(mylock)
         {
         // Three marker lines, each prefixed with the short time, added before the cut so the tab
         // shows that older entries were dropped.
         string data = DateTime.Now.ToShortTimeString() + "------------------------------------------------\r\n" +
                        DateTime.Now.ToShortTimeString() + "Deleting Older Entries To Reduce Console Data\r\n" +
                        DateTime.Now.ToShortTimeString() + "------------------------------------------------\r\n";

         Dispatcher.BeginInvoke(new Action
            (
            () =>
            {
            switch (consoleid)
               {

               case 1:
                  // Length is checked when the queued work runs; at 40,000 characters or more the
                  // marker is added and the first 5,000 characters removed, so a 40,020-character
                  // log becomes 35,020 plus the marker length.
                  if(this.DebugConsoleTab1TextBox.Text.Length > 39999)
                     {
                     this.DebugConsoleTab1TextBox.Text += data;
                     this.DebugConsoleTab1TextBox.Text = this.DebugConsoleTab1TextBox.Text.Remove(0, 5000);
                     }
                  break;

               case 2:
                  if(this.DebugConsoleTab2TextBox.Text.Length > 39999)
                     {
                     this.DebugConsoleTab2TextBox.Text += data;
                     this.DebugConsoleTab2TextBox.Text = this.DebugConsoleTab2TextBox.Text.Remove(0, 5000);
                     }
                  break;

               case 3:
                  if(this.DebugConsoleTab3TextBox.Text.Length > 39999)
                     {
                     this.DebugConsoleTab3TextBox.Text += data;
                     this.DebugConsoleTab3TextBox.Text = this.DebugConsoleTab3TextBox.Text.Remove(0, 5000);
                     }
                  break;
                  
               case 4:
                  if(this.DebugConsoleTab4TextBox.Text.Length > 39999)
                     {
                     this.DebugConsoleTab4TextBox.Text += data;
                     this.DebugConsoleTab4TextBox.Text = this.DebugConsoleTab4TextBox.Text.Remove(0, 5000);
                     }
                  break;
                  
               case 5:
                  if(this.DebugConsoleTab5TextBox.Text.Length > 39999)
                     {
                     this.DebugConsoleTab5TextBox.Text += data;
                     this.DebugConsoleTab5TextBox.Text = this.DebugConsoleTab5TextBox.Text.Remove(0, 5000);
                     }
                  break;

               }
            }
            )
            );

         }
      }

   public void ClearConsole(object sender, EventArgs e)
      {
      this.Clear();
      }
      
   public void Clear()
      {
      this.Clear(0);
      }
      
   public void Clear(int consoleid)
      {
      lock(mylock)
         {
         Dispatcher.BeginInvoke(new Action
            (
            () =>
            {

            // Id 0 resolves to the selected tab on the UI thread at run time; with no selection
            // SelectedIndex is -1, giving 0, which matches no case and clears nothing.
            if(consoleid == 0) consoleid = this.DebugConsoleTabControl.SelectedIndex + 1;

            switch(consoleid)
               {
               case 1:
                  this.DebugConsoleTab1TextBox.Clear();
                  break;
            
               case 2:
                  this.DebugConsoleTab2TextBox.Clear();
                  break;
            
               case 3:
                  this.DebugConsoleTab3TextBox.Clear();
                  break;
            
               case 4:
                  this.DebugConsoleTab4TextBox.Clear();
                  break;
            
               case 5:
                  this.DebugConsoleTab5TextBox.Clear();
                  break;
               }

            // The note naming the cleared id goes to tab 1's text box, whichever tab was cleared.
            this.DebugConsoleTab1TextBox.Text += "Cleared Console:  " + consoleid + "\r\n";
            }
            )
            );

         }
      }

   
   public void ShowDebugConsole(object sender, EventArgs e)
      {
      this.ShowConsole();
      }

   public void ShowConsole()
      {
      this.Show();
      }

   public void HideDebugConsole(object sender, EventArgs e)
      {
      this.HideConsole();
      }

   public void HideConsole()
      {
      this.Hide();
      }
      
   private void HideDebugConsoleButton_Click(object sender, RoutedEventArgs e)
      {
      this.Hide();
      }

   // The window's X hides it like the Hide button, so the tray can show it again; application
   // shutdown ignores the cancel.
   private void DebugConsole_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
      e.Cancel = true;
      this.Hide();
      }
   }
}
