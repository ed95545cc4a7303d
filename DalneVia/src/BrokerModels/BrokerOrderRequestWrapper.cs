/*
 * Groups a list of order requests under one set of user and tagging details; these fields match
 * same-named BrokerOrder fields, and the class has no logic.
 */
using System.Collections.Generic;

namespace DalneVia.BrokerModels;

public class BrokerOrderRequestWrapper  
{      
    public int UserId { get; set; }           
    public string UserName { get; set; }      
    public string Action { get; set; }        
    public string Macro { get; set; }         
    public string EntryMethod { get; set; }   
    public string StrategyName { get; set; }  
    public string ReferenceTag { get; set; }  
    public string Comments { get; set; }      
    public string OcaGroupName { get; set; }  
    public List<BrokerOrderRequest> Orders { get; set; }      
}
