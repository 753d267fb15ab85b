// NationUserAccount imports both RestSharp and System.Windows; its DataFormat is RestSharp's.
global using DataFormat = RestSharp.DataFormat;
