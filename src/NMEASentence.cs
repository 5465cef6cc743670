/*
 * Abstract base for sentence parsers: each subclass implements parse on the sentence text, and the
 * helpers here turn fields into values without throwing. The substring helpers return the text
 * error on a range failure; parseInt and parseDouble return 0 for an empty field and, for text
 * that does not parse, trace it and return 0.
 */
using System;
/// <summary>
/// Summary description for NMEASentence.
/// </summary>
public abstract class NMEASentence {
	
  public abstract void parse(string buf);
  
  protected string substring(string s, int startindex, int length)
  {
    try {
        return s.Substring(startindex, length);
    } catch (ArgumentOutOfRangeException) {
        return "error";
    }
  }
  
  protected string substring(string s, int startindex)
  {
    try {
        return s.Substring(startindex);
    } catch (ArgumentOutOfRangeException) {
        return "error";
    }
  }
  
  protected int parseInt(string s) {
	  
		try
		{
        // An empty field is a normal gap in a sentence and yields 0 without a trace.
        if (s.Length > 0) {
          return Int32.Parse(s);
        } else {
          return 0;
        }
			
      }
		catch(Exception ex)
		{
			string pch;
			pch = ex.ToString();
			Reader.traceBox.update("\r\nNMEA parseInt >"+s+"<\r\n");
			return 0;
		}
  } 
  
  protected double parseDouble(string s) {
		
		try
		{
        if (s.Length > 0) {
          // Parses as double precision with Reader.cF, so '.' is the decimal separator.
          return Double.Parse(s, Reader.cF);
        } else {
          return 0;
        }
			
      }
		catch(Exception ex)
		{
			string pch;
			pch = ex.ToString();
			Reader.traceBox.update("\r\nNMEA parseDouble >"+s+"<\r\n");
			return 0;
		}  
  } 
  
}
