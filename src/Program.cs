/*
 * Starts the program by running one Download pass on an STA thread.
 */
using System;

namespace Excel暗記システム
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
        new Download().download();
    }
  }
}
