// Lets the global-namespace files see ManagerBase by its bare name.
global using Assets._CrimeStories._Scripts;
