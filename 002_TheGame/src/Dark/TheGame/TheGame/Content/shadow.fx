// Placeholder for the light and shadow effect: the XNA stand-in draws nothing.
